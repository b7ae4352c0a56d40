/*
 * Shows the enemy's information panel in an arcana battle using one of two groups of objects: the
 * major group when the battle environment's battle type is 2, and the minor group otherwise. For
 * type 2, Preparation starts loading the name, nickname and card-name images. SetEnemyData hides
 * everything and fills in the chosen group. Hide with the Display status then reveals it through
 * the Display coroutine. ReverseOn toggles the reverse overlays, and the two reverse animations
 * fade them and return their duration in seconds. Frame effects and loaded textures are created at
 * runtime and destroyed in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using Academy;
using Academy.Arcana;
using Academy.UI;
using Academy.Common;

namespace Academy.ArcanaBattle
{
	[AddComponentMenu("ArcanaBattle/EnemyInfomation")]
	public class EnemyInfomation : BattleObjectBase
	{
		/// <summary>
		/// 大アルカナオブジェクト
		/// </summary>
		[SerializeField]
		private MajorArcanaObj major_ = null;

		/// <summary>
		/// 小アルカナオブジェクト
		/// </summary>
		[SerializeField]
		private MinorArcanaObj minor_ = null;

		/// <summary>
		/// 逆位置アニメ関連
		/// </summary>
		[SerializeField]
		private ReverseAnimationCerves reverse_animation = null;	// 逆位置アニメ関連
		/// <summary>
		/// Timing in seconds, read by both reverse animations; the defaults give a 0.5 s fade-in, a
		/// 1.0 s hold and a 1.0 s fade-out.
		/// </summary>
		public ReverseTime reverse_time = null;

		/// <summary>
		/// 響きエフェクトの深度設定 
		/// </summary>
		[SerializeField]
		private Common.EffectDepthSet effect_depth_set_ = null;

		/// <summary>
		/// 逆位置時ON
		/// </summary>
		bool reverse_ = false;

		/// <summary>
		/// Runs the base preparation first, then for battle type 2 starts LoadTexture as a
		/// coroutine on this component, so the major images arrive over later frames rather than
		/// before this returns.
		/// </summary>
		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);

			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2) {
				StartCoroutine (LoadTexture ());
			}
		}

		/// <summary>
		/// Only the Display status starts the reveal coroutine; any other status is handled by the
		/// base alone.
		/// </summary>
		public override void Hide(HideStates hide_status)
		{
			base.Hide(hide_status);

			if ( ( hide_status == HideStates.Display) ) {
				StartCoroutine(Display());
			}
		}

		public void SetEnemyData()
		{
			Academy.Arcana.BattleArcanaData enemy_data = AppGameData.temporary.arcana_battle_container.battle_enemy;

			// Every base, both reverse overlays and the possession marker are hidden first, so
			// nothing shows until Display activates the chosen base.
			minor_.minor_base.SetActive(false);
			major_.major_base.SetActive(false);
			major_.reverse_obj.SetActive(false);
			minor_.reverse_obj.SetActive(false);
			minor_.possession.SetActive(false);

			if ( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != 2 ) {
				minor_.name.text = enemy_data.name;
				minor_.suit.text = GameSystem.arcana_manager.GetSuitData(enemy_data.suit).name;
				minor_.description.text = enemy_data.description;
				minor_.rank.spriteName = GameSystem.arcana_manager.GetSpriteNameBattleBeforeRank(enemy_data);
				minor_.rank.MakePixelPerfect();
				minor_.degree.text = enemy_data.degree;
				// The sprite name is built by appending the week type, so a week type of 3 gives
				// "week_03".
				minor_.week.spriteName = "week_0" + enemy_data.week_type;

				// Places the rank sprite against the degree label and the week base against the
				// suit label; see SetCenterPosition.
				SetCenterPosition(minor_.rank, minor_.degree);
				SetCenterPosition(minor_.week_base, minor_.suit);
			} else {
				// The name panel starts transparent; NameDisplay later sets it to 1 during
				// Display.
				major_.name_panel.alpha = 0;

				// Both values are cast to float so the ratio is not truncated by integer division:
				// 30 of 120 HP gives 0.25 on the bar.
				major_.hp_bar.value = (float) AppGameData.temporary.arcana_battle_container.battle_environment.enemy_hp / (float) AppGameData.temporary.arcana_battle_container.battle_environment.enemy_max_hp;
				SetEnemyData_lv();
			}
		}

		/// <summary>
		/// Shows or hides the reverse overlay of both groups and remembers the choice for the two
		/// reverse animations.
		/// </summary>
		public void ReverseOn( bool is_reverse )
		{
			major_.reverse_obj.SetActive( is_reverse );
			minor_.reverse_obj.SetActive( is_reverse );

			reverse_ = is_reverse;
		}
		/// <summary>
		/// Fades the minor reverse overlay from 0 to 1 over reverse_time.in_ and returns the fade
		/// plus the hold time, 1.5 s with the defaults; when reverse is off, no tween starts and 0
		/// is returned.
		/// </summary>
		public float ReverseInAnimation()
		{
			if ( reverse_ ) {
				TweenAlpha tween_alpha = TweenAlpha.Begin( minor_.reverse_obj, reverse_time.in_ , 1.0f );
				tween_alpha.delay = 0;
				tween_alpha.from = 0;
				tween_alpha.animationCurve = reverse_animation.in_;
				tween_alpha.style = UITweener.Style.Once;

				return ( reverse_time.in_ + reverse_time.display_ );
			}
			return 0.0f;
		}

		/// <summary>
		/// Fades the minor reverse overlay from 1 to 0 and returns the fade length, 1.0 s by
		/// default, or 0 when reverse is off.
		/// </summary>
		public float ReverseOutAnimation()
		{
			if ( reverse_ ) {
				TweenAlpha tween_alpha = TweenAlpha.Begin( minor_.reverse_obj, reverse_time.out_ , 0.0f );
				tween_alpha.delay = 0;
				tween_alpha.from = 1.0f;
				tween_alpha.animationCurve = reverse_animation.out_;
				tween_alpha.style = UITweener.Style.Once;

				return reverse_time.out_;
			}
			return 0.0f;
		}


		public IEnumerator Display()
		{
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2) {
				// スキップ中は名前バトンINが多く立ち上がるようにディレイ短縮
				if (AppGameData.temporary.arcana_battle_container.is_fast_skip) {
					// Under fast skip the pedestal shows at once and the name 0.3 s later;
					// otherwise they follow after 0.5 s and 0.8 s. Invoke finds these private
					// methods by their name strings, so renaming them stops the reveal without a
					// compile error.
					NameBaseDisplay ();
					Invoke ("NameDisplay", 0.3f);
					yield return 0;
					major_.major_base.SetActive (true);
				} else {
					Invoke ("NameBaseDisplay", 0.5f);
					Invoke ("NameDisplay", 0.8f);
					yield return 0;
					major_.major_base.SetActive (true);
				}
			} else {
				minor_.minor_base.SetActive(true);
			}

			int week_ = AppGameData.temporary.arcana_battle_container.battle_enemy.week_type ;
			// DayOfWeek counts Sunday as 0 through Saturday as 6, so the effect shows only when
			// the enemy's week type equals the weekday of the login date; a Wednesday login gives
			// 3. Parse throws if the stored string is not a valid date.
			effect_depth_set_.gameObject.SetActive( week_ == (int)System.DateTime.Parse(AppGameData.temporary.login_date_).DayOfWeek  );
		}

		/// <summary>
		/// Returns the state actually applied. A request to show is kept only when result capture
		/// is not being skipped and the arcana data entry for the enemy's suit is null; a request
		/// to hide always hides.
		/// </summary>
		public bool ActivePossessionEffect( bool active )
		{
			if ( active )
			{
				if (battle_.IsSkipResultCapture())
				{
					active = false;
				}
				else if ( GameSystem.arcana_manager.arcana_data[AppGameData.temporary.arcana_battle_container.battle_enemy.suit] == null )
				{
					active = true;
				}
				else
				{
					active = false;
				}
			}
			minor_.possession.SetActive(active);
			
			return active;
		}

		/// <summary>
		/// バトン台座を表示する
		/// </summary>
		private void NameBaseDisplay()
		{
			// The sound plays only while the matching frame effect does not exist yet, which is
			// before LoadMajorEffect below creates it, so later calls stay silent.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.discovery) {
				if (major_.major_discovery == null)
					CRI.AtomAudioPlayer.Play ("BATTLE_MAJOR_DISCOVERY", false, false);
			} else {
				if (major_.major_encounter == null)
					CRI.AtomAudioPlayer.Play ("BATTLE_MAJOR_ENCOUNTER", false, false);
			}
			LoadMajorEffect ();
		}

		/// <summary>
		/// バトン名前を表示する
		/// </summary>
		private void NameDisplay()
		{
			major_.name_panel.alpha = 1.0f;
		}

		/// <summary>
		/// major_ is null after OnDestroy, so the check keeps late calls from throwing; Refresh
		/// applies the new alpha to the panel immediately.
		/// </summary>
		public void NameDisplayAlpha( float alpha )
		{
			if ( major_ != null ) {
				major_.name_panel.alpha = alpha;
				major_.name_panel.Refresh();
			}
		}
	
		/// <summary>
		/// 表示中のアルカナ情報を非表示にする
		/// </summary>
		public void Restart()
		{
			// The possession marker is left as it is here, unlike in SetEnemyData.
			minor_.minor_base.SetActive(false);
			major_.major_base.SetActive(false);
			major_.reverse_obj.SetActive(false);
			minor_.reverse_obj.SetActive(false);
		}

		/// <summary>
		/// 2Dテキストを2Dスプライトの中心に移動する
		/// </summary>
		/// <param name="sprite">相対位置を変えないスプライト</param>
		/// <param name="label">中心に移動するテキスト</param>
		private void SetCenterPosition(UISprite sprite, UILabel label)
		{
			// Text width is estimated as character count times font size, with no real glyph
			// measurement.
			float sprite_w = sprite.width;
			float text_w   = label.text.Length * label.fontSize;

			Vector3 position = Vector3.zero;
			position.x = ( -text_w / 2.0f ) ;
			// The sprite shifts left by half the text width and the label shifts right by half the
			// sprite width, both at y and z 0. For example, label "ABC" at size 20 next to a
			// 40-wide sprite gives sprite x -30 and label x 20.
			sprite.transform.localPosition = position;

			position.x = ( sprite_w / 2.0f )  ;
			label.transform.localPosition = position;
		}

		private IEnumerator LoadTexture()
		{
			// One binder serves all three image loads and is released at the end, after the level
			// sprites are set.
			CRI.BindModule binder = new CRI.BindModule();
			yield return StartCoroutine(binder.BindCpk(this, CRI.BindModule.installTargetPath, "majorname.cpk", false, null));
			string load_name;

			// The enemy id is zero-padded to five digits, so id 42 gives "Arcananame_00042.png".
			load_name = string.Format("{0}{1:D5}{2}", "Arcananame_", AppGameData.temporary.arcana_battle_container.battle_enemy.id, ".png");
			yield return StartCoroutine(binder.LoadFile(this, load_name));

			Texture2D tex_ = new Texture2D( 0, 0, TextureFormat.ARGB32, false ) ;
			// If the file did not load, the new texture is not assigned and the widget keeps its
			// previous texture; loaded bytes are removed from the binder once decoded.
			if ( binder.load_files.ContainsKey(load_name) ) {
				tex_.LoadImage(binder.load_files[load_name]);
				binder.RemoveFile(load_name);

				major_.name.mainTexture = tex_;
				major_.name.MakePixelPerfect();
			}

			load_name = string.Format("{0}{1:D5}{2}", "ArcanaNickname_", AppGameData.temporary.arcana_battle_container.battle_enemy.id, ".png");
			yield return StartCoroutine(binder.LoadFile(this, load_name));

			tex_ = new Texture2D( 0, 0, TextureFormat.ARGB32, false );
			if ( binder.load_files.ContainsKey(load_name) ) {
				tex_.LoadImage(binder.load_files[load_name]);
				binder.RemoveFile(load_name);

				major_.degree.mainTexture = tex_;
				major_.degree.MakePixelPerfect();
			}

			load_name = string.Format("{0}{1:D5}{2}", "ArcanaCardname_", AppGameData.temporary.arcana_battle_container.battle_enemy.id, ".png");
			yield return StartCoroutine(binder.LoadFile(this, load_name));

			tex_ = new Texture2D( 0, 0, TextureFormat.ARGB32, false );
			if ( binder.load_files.ContainsKey(load_name) ) {
				tex_.LoadImage(binder.load_files[load_name]);
				binder.RemoveFile(load_name);

				major_.suit.mainTexture = tex_;
				major_.suit.MakePixelPerfect();
			}
			int lv = AppGameData.temporary.arcana_battle_container.battle_environment.major_lv;
			bool is_masterMode = AppGameData.temporary.arcana_battle_container.battle_environment.major_isMasterMode;
			
			if(is_masterMode){
			}else{
				//通常レベル表示
				UISprite spr;
				// Level 27 sets the tens sprite to "btl_major_num_02" and the ones sprite to
				// "btl_major_num_07". Below level 10 the tens sprite name is left unchanged, and
				// SetEnemyData_lv hides that sprite.
				if(lv/10>= 1)//10の位
				{
					load_name = string.Format("{0}{1:D2}", "btl_major_num_", lv/10);
					spr = major_.lv_10;
					spr.spriteName = load_name;
					spr.MakePixelPerfect();
				}
				//1の位
				load_name = string.Format("{0}{1:D2}", "btl_major_num_", lv%10);
				spr = major_.lv_1;
				spr.spriteName = load_name;
				spr.MakePixelPerfect();
			}
			binder.RemoveFileAll();
			binder.RemoveBindAll();
			binder.Dispose();
		}

		private void LoadMajorEffect()
		{
			Transform	obj;
			// Creates at most one frame effect of each kind, discovery or encounter, chosen by the
			// battle environment; a mutated major arcana uses the "_01" variant. The new effect is
			// parented to its anchor at the local origin.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.discovery) {
				if (major_.major_discovery == null) {
					string effectName = "ef_battle_arcana_discovery_frame";
					if (GameSystem.arcana_manager.IsMutationMajorArcana (AppGameData.temporary.arcana_battle_container.battle_enemy.id)) {
						effectName = "ef_battle_arcana_discovery_frame_01";
					}
					obj = CreateEffectObject (effectName, 3002, major_.name_panel.sortingOrder - 1);
					major_.major_discovery = obj.GetComponent<EffectDepthSet>() ;
					major_.major_discovery.transform.parent = major_.major_discovery_anchor;
					major_.major_discovery.transform.localPosition = Vector3.zero;
				}
			} else {
				if (major_.major_encounter == null) {
					string effectName = "ef_battle_arcana_appearance_frame";
					if (GameSystem.arcana_manager.IsMutationMajorArcana (AppGameData.temporary.arcana_battle_container.battle_enemy.id)) {
						effectName = "ef_battle_arcana_appearance_frame_01";
					}
					obj = CreateEffectObject (effectName, 3002, major_.name_panel.sortingOrder - 1);
					major_.major_encounter = obj.GetComponent<EffectDepthSet>() ;
					major_.major_encounter.transform.parent = major_.major_encounter_anchor;
					major_.major_encounter.transform.localPosition = Vector3.zero;
				}
			}
		}

		/// <summary>
		/// Clones the named prefab from the battle's effect table, adds an EffectDepthSet to the
		/// clone and sets that component's queue to the given depth.
		/// </summary>
		private Transform CreateEffectObject(string name, int depth, int sort_order)
		{
			Transform  effect_transform = battle_.effect_manager.getEffectTable(name) ;

			Transform	transform = Instantiate(effect_transform) ;

			EffectDepthSet depth_set = transform.gameObject.AddComponent<EffectDepthSet>();	
			depth_set.ReSetQueue(depth);

			return transform;			
		}
		
		/// <summary>
		/// レベル表示
		/// </summary>
		private void SetEnemyData_lv()
		{
			//レベルセット
			int lv = AppGameData.temporary.arcana_battle_container.battle_environment.major_lv;
			bool is_masterMode = AppGameData.temporary.arcana_battle_container.battle_environment.major_isMasterMode;
			// Master mode hides the LV label and both digits here; major_showAnime later shows the
			// MAX object. In normal mode the tens digit shows only from level 10 upward.
			if( is_masterMode ){
				//マスタ表示
				major_.lv_master_obj.SetActive(false);
				major_.lv.gameObject.SetActive(false);
				major_.lv_1.gameObject.SetActive(false);
				major_.lv_10.gameObject.SetActive(false);
			}
			else {
				//通常表示
				major_.lv_master_obj.SetActive(false);
				major_.lv.gameObject.SetActive(true);
				if(lv/10>= 1)
				{//10の位
					major_.lv_1.gameObject.SetActive(true);
					major_.lv_10.gameObject.SetActive(true);
				}else{
					//1の位
					major_.lv_1.gameObject.SetActive(true);
					major_.lv_10.gameObject.SetActive(false);

				}
			}
		}
		
		/// <summary>
		/// マスタバージョンのアニメーション再生
		/// </summary>
		public void major_showAnime()
		{
			// Does nothing outside master mode. In master mode it activates the MAX object and
			// plays its alpha and scale tweens forward.
			bool is_masterMode = AppGameData.temporary.arcana_battle_container.battle_environment.major_isMasterMode;
			if(is_masterMode){
				//マスタ表示
				major_.lv_master_obj.SetActive(true);
				TweenAlpha a = major_.lv_master_obj.GetComponent<TweenAlpha> ();
				TweenScale s = major_.lv_master_obj.GetComponent<TweenScale> ();
				a.gameObject.SetActive(true);
				a.PlayForward();
				s.gameObject.SetActive(true);
				s.PlayForward();
				
			}
		}

		/// <summary>
		/// Textures created with new Texture2D in LoadTexture are not freed along with the
		/// GameObject, so they are destroyed explicitly; the frame effects are detached from their
		/// anchors and destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// テクスチャの削除
			if ( major_.name.mainTexture != null ) {
				Destroy(major_.name.mainTexture);
			}
			if ( major_.degree.mainTexture != null ) {
				Destroy(major_.degree.mainTexture);
			}
			if ( major_.suit.mainTexture != null ) {
				Destroy(major_.suit.mainTexture);
			}
			if (major_.major_discovery != null) {
				major_.major_discovery.transform.SetParent (null);
				Destroy (major_.major_discovery.gameObject);
			}
			if (major_.major_encounter != null) {
				major_.major_encounter.transform.SetParent (null);
				Destroy (major_.major_encounter.gameObject);
			}
			major_ = null;
			minor_ = null;
			reverse_animation = null;
			reverse_time = null;
		}

		/// <summary>
		/// Inspector references for the battle type 2 display; the two frame effect fields start
		/// empty and are filled by LoadMajorEffect.
		/// </summary>
		[Serializable]
		private class MajorArcanaObj
		{
			/// <summary>
			/// BaBon描画用オブジェクト
			/// </summary>
			public GameObject	major_base;
			/// <summary>
			/// 魔法陣表示用オブジェクト
			/// </summary>
			public Common.EffectDepthSet 				major_encounter;
			public Common.EffectDepthSet 				major_discovery;
			public Transform				major_encounter_anchor;
			public Transform				major_discovery_anchor;
			public UIPanel  name_panel;
			public UITexture name;
			public UITexture degree;
			public UITexture suit;
			/// <summary>
			/// レベルスプライト
			/// </summary>
			public UISprite lv;//"LV"
			public UISprite lv_10;//10の位
			public UISprite lv_1;//1の位
			/// <summary>
			/// マスタースプライト
			/// </summary>
			public UISprite lv_master;//"MAX"画像
			public GameObject lv_master_obj;//"MAX"アニメーション
			
			/// <summary>
			/// 逆位置表示用オブジェクト
			/// </summary>
			public GameObject reverse_obj;
			/// <summary>
			/// Set from the enemy's HP ratio in SetEnemyData.
			/// </summary>
			public UISlider hp_bar;
		}

		/// <summary>
		/// Inspector references for the display used by every battle type other than 2, filled from
		/// the enemy's BattleArcanaData in SetEnemyData.
		/// </summary>
		[Serializable]
		private class MinorArcanaObj
		{
			/// <summary>
			/// 小アルカナ描画用オブジェクト
			/// </summary>
			public GameObject	minor_base;

			/// <summary>
			/// 名前
			/// </summary>
			public UILabel		name;
	
			/// <summary>
			/// スート
			/// </summary>
			public UILabel		suit;
	
			/// <summary>
			/// 曜日(土台)
			/// </summary>
			public UISprite		week_base;

			/// <summary>
			/// 曜日
			/// </summary>
			public UISprite		week;

			/// <summary>
			/// 説明
			/// </summary>
			public UILabel		description;

			/// <summary>
			/// ランク
			/// </summary>
			public UILabel		degree;

			/// <summary>
			/// ランク
			/// </summary>
			public UISprite		rank;

			/// <summary>
			/// 逆位置表示用オブジェクト
			/// </summary>
			public GameObject	reverse_obj;

			/// <summary>
			/// 憑依表示用オブジェクト
			/// </summary>
			public GameObject	possession;			
		}

		/// <summary>
		/// Curves that drive the reverse overlay fades: in_ for the fade-in and out_ for the
		/// fade-out.
		/// </summary>
		[Serializable]
		private class ReverseAnimationCerves
		{
			/// <summary>
			/// 登場中の移動を制御するカーブ
			/// </summary>
			public AnimationCurve	in_;

			/// <summary>
			/// 退場中の移動を制御するカーブ
			/// </summary>
			public AnimationCurve	out_;
		}

		[Serializable]
		public class ReverseTime
		{
			/// <summary>
			/// 飛来時間
			/// </summary>
			public float	in_ = 0.5f;

			/// <summary>
			/// 表示し続ける時間 
			/// </summary>
			public float	display_ = 1.0f;
	
			/// <summary>
			/// 撤去時間
			/// </summary>
			public float	out_ = 1.0f;
		}

		/// <summary>
		/// 呪文選択コンテナの状態
		/// </summary>
		private enum NextState
		{
			Battle,				///< 戦闘続行
			Restart,			///< 呪文選択からやり直し
			End,				///< 呪文選択終了
		};		
	}
}
