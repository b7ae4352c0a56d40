/*
 * Runs one card-style arcana in the battle scene, and the speech balloon that shows text above it.
 * Preparation, or restart on replay, caches the tweens and the parent UIPanel, hides the status UI
 * and the input collider, and gives the card texture its own material. SetArcana then fills the
 * card. EntryAnimation or CutEntryAnimation slides the card in, and StatusObjectOn, registered as
 * the position tween's finish callback, shows the status UI again and turns input back on. Attack,
 * avoid and damage motions use NGUI tweens or iTween and return to WaitAnimation, while death
 * switches the card to a monotone shader state and mono atlas. ArcanaInfomation shows one balloon
 * text at a time after a short wait and queues later texts for Update to show in turn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy.Arcana;

namespace Academy
{
	namespace ArcanaBattle
	{
		/// <summary>
		/// カードアルカナ
		/// </summary>
		[AddComponentMenu( "ArcanaBattle/ArcanaCardObject" )]
		public class ArcanaCardObject : ArcanaObject
		{
			/// <summary>
			/// アルカナカードオブジェクト
			/// </summary>
			[SerializeField]
			private BattleArcanaIcon			card;							// <<入力情報
			
			/// <summary>
			/// Card component whose help object is hidden in SetArcana and toggled by ViewHelpIcon.
			/// </summary>
			[SerializeField]
			private ArcanaCard					arcana_card_;
			
			/// <summary>
			/// 座標を記憶
			/// </summary>
			private Vector3						default_pos;					// >>処理中間データ
			
			/// <summary>
			/// カーソル
			/// </summary>
			[SerializeField]
			private GameObject					arrow;							// <<入力情報
			
			/// <summary>
			/// Skill-usable indicator; its activeSelf is the state GetUseSkillActivate reports and
			/// RefreshDisplay restores after a base refresh.
			/// </summary>
			[SerializeField]
			private GameObject					use_skill_obj;					// <<入力情報
			
			/// <summary>
			/// 情報表示
			/// </summary>
			[SerializeField]
			private ArcanaInfomation			arcana_info;					// <<入力情報
		
			/// <summary>
			/// スキル情報のオブジェクト
			/// </summary>
			[SerializeField]
			private GameObject					skill_object;					// <<入力情報
		
			/// <summary>
			/// HP情報のオブジェクト
			/// </summary>
			[SerializeField]
			private GameObject					hp_object;						// <<入力情報
		
			/// <summary>
			/// Name情報のオブジェクト
			/// </summary>
			[SerializeField]
			private GameObject					name_object;					// <<入力情報
		
			/// <summary>
			/// AC選択当たり判定オブジェクト
			/// </summary>
			[SerializeField]
			private BoxCollider					card_collider;					// <<入力情報
		
			/// <summary>
			/// クリティカルのオブジェクト
			/// </summary>
			[SerializeField]
			private GameObject					critical_obj;					// <<入力情報
		
			/// <summary>
			/// 被写体のUIAtlas
			/// </summary>
			[SerializeField]
			private UIAtlas						atlas_;							// <<入力情報
		
			/// <summary>
			/// 被写体のモノトーン用UIAtlas
			/// </summary>
			[SerializeField]
			private UIAtlas						mono_atlas_;					// <<入力情報
		
			/// <summary>
			/// 入れ墨表示オブジェクト
			/// </summary>
			[SerializeField]
			private GameObject					garment_obj_;					// <<入力情報
		
			/// <summary>
			/// 入れ墨表示ラベル
			/// </summary>
			[SerializeField]
			private UILabel						garment_text_;					// <<入力情報

			/// <summary>
			/// Set false when LoadArousalTexture starts and true only after the texture is assigned
			/// to the effect material, so callers can poll it while the coroutine runs.
			/// </summary>
			public bool ArousalTexture_loaded;
			
			/// <summary>
			/// 覚醒立ち絵テクスチャ
			/// </summary>
			public Texture2D					arousal_texture_;
			
			/// <summary>
			/// 退避させていたポジションを戻すための変数
			/// </summary>
			private float						old_position_y_;				// >>処理中間データ
		
			/// <summary>
			/// 退避させていたポジションを戻すための変数(Getter)
			/// </summary>
			public float						old_position_y { get { return old_position_y_; } }
		
			/// <summary>
			/// スキルマックスフラグ
			/// </summary>
			private bool						is_skill_max_;					// >>処理中間データ
		
			/// <summary>
			/// アルカナカード
			/// </summary>
			public BattleArcanaIcon				arcana_card { get { return card; } }
			
			/// <summary>
			/// カード型かどうか
			/// </summary>
			public Academy.Arcana.ArcanaCard	arcana_card_card { get { return arcana_card_; } }

			/// <summary>
			/// Frame sprites fetched in Preparation or restart; the death-look methods swap their
			/// atlas between atlas_ and mono_atlas_, so one of those two must run first.
			/// </summary>
			private List<UISprite> card_frame;
			
			/// <summary>
			/// UIPanelキャッシュ
			/// </summary>
			private UIPanel parrentUIPanel;

			/// <summary>
			/// OnUpdate adds deltaTime to currentWait and refreshes the parent panel once it
			/// exceeds refreshTime, then resets it, so the panel is refreshed about every 2
			/// seconds.
			/// </summary>
			private float refreshTime = 2f;
			private float currentWait = 0f;
			
			/// <summary>
			/// サポート召喚フラグ
			/// </summary>
			private bool is_call_Support = false;

			/// <summary>
			/// 登場アニメーションかどうか判定用
			/// </summary>
			private bool is_entry = false;

			/// <summary>
			/// SE再生可能フラグ
			/// </summary>
			private bool is_se;

			/// <summary>
			/// フレンド戦フラグ
			/// </summary>
			private bool isFriend_;

			/// <summary>
			/// Do First
			/// </summary>
			public override void Preparation( ArcanaBattleController in_controller )
			{
				// The base runs first; the steps below then put the card into its hidden pre-entry
				// state.
				base.Preparation( in_controller );

				// カードオブジェクトのTweenAnimationはignoreTimeScale可能にしておく
				card.gameObject.GetComponent<TweenPosition>().ignoreTimeScale = false;
				
				// UIPanelを取得
 				var targetObject = this.transform.parent.gameObject;
 				// The panel found here is refreshed by the death-look methods and OnUpdate, so a
 				// parent without a UIPanel leaves parrentUIPanel null.
 				if(targetObject)
 					parrentUIPanel = targetObject.transform.GetComponent<UIPanel>();
 				
				// These cached tweens are the ones BattleStart and the finish callback below work
				// on until an animation method replaces them through UITweener.Begin.
				tween_pos			= card.gameObject.GetComponent<TweenPosition>();
				tween_scale			= card.gameObject.GetComponent<TweenScale>();

				// 逆立ちゲームの場合は、カードをマイナスする
				if( AppGameData.temporary.arcana_battle_container.battle_environment.reverse ){
					// In reversed battles the card is lowered by 20 units in world space before
					// its entry.
					Vector3	vec			= card.transform.position;
					card.transform.position	= new Vector3( vec.x, vec.y - 20f, vec.z );
				}
				
				// Status, interface and input stay off until the entry tween finishes and
				// StatusObjectOn turns them back on.
				InterfaceDisplay( false );
				
				ActiveStatusObject( false );
				
				// 当たり判定もオフにしておく
				SetColliderEnable( false );
				
				// When the position tween ends, StatusObjectOn shows the status objects, enables
				// the collider and stores the card's Y in old_position_y_.
				tween_pos.SetOnFinished( StatusObjectOn );
			
				// The new material is built from the same shader, belongs to this object and is
				// destroyed in OnDestroy, so the shader values set later go to this instance only.
				card.texture_.material = new Material( card.texture_.material.shader );
			
				card_frame = card.card.GetSprites();
				
				// Starts in the living look; this needs card_frame and parrentUIPanel, which are
				// set just above.
				SetDieMatelial( false );
			
			}
			
			// 再生に使う
			public void restart(){
				// カードオブジェクトのTweenAnimationはignoreTimeScale可能にしておく
				card.gameObject.GetComponent<TweenPosition>().ignoreTimeScale = false;
				
				// UIPanelを取得
 				GameObject targetObject = this.transform.parent.gameObject;
 				if(targetObject)
 					parrentUIPanel = targetObject.transform.GetComponent<UIPanel>();
 				
				tween_pos			= card.gameObject.GetComponent<TweenPosition>();
				tween_scale			= card.gameObject.GetComponent<TweenScale>();

				// 逆立ちゲームの場合は、カードをマイナスする
				if( AppGameData.temporary.arcana_battle_container.battle_environment.reverse ){
					Vector3	vec			= card.transform.position;
					card.transform.position	= new Vector3( vec.x, vec.y - 20f, vec.z );
				}
				
				InterfaceDisplay( false );
				
				ActiveStatusObject( false );
				
				// 当たり判定もオフにしておく
				SetColliderEnable( false );
				
				tween_pos.SetOnFinished( StatusObjectOn );
			
				card.texture_.material = new Material( card.texture_.material.shader );
			
				card_frame = card.card.GetSprites();
				
				SetDieMatelial( false );
				// Repeats the Preparation steps without calling the base, then marks an entry in
				// progress and mutes the death sound until EntryAnimation_finish sets is_se again.
				is_entry = true;
				is_se = false;
			}
			
			/// <summary>
			/// アルカナデータをセットする
			/// </summary>
			public override void SetArcana( BattleArcanaData in_data, bool isBattle = false, bool isFriend = false ){
				// Only in_data reaches the base; isBattle and isFriend are used below for the card
				// display and the friend flag.
				base.SetArcana( in_data );
				
				// A null entry means this slot has no arcana, so the whole object is hidden.
				if( in_data == null ){
					// 登録なしなのでオブジェクトを非表示にする
					this.gameObject.SetActive( false );
				}
				else{
					// アルカナセット準備
					ArcanaSetup();
					
					// アルカナカードに表示
					card.SetData( arcana, isBattle, isFriend );
					// The card and its effect object get the same data and flags.
					effect_arcana.SetData( arcana, isBattle, isFriend );
						
					arcana_card_.GetHelpObj().SetActive( false );
				
					garmentSet( in_data.garments );
					
					// LoadArousalTexture reads this flag later to choose the locked image.
					isFriend_ = isFriend;
				}
			}
	
			/// <summary>
			/// 入れ墨表示を設定
			/// </summary>
			private void garmentSet( List<int> garmentList ){
				// A null or empty list leaves the label text unchanged; garmentView hides the
				// object in those cases anyway.
				if( garmentList == null ){
					return;
				}
				if( garmentList.Count == 0 ){
					return;
				}
				
				int count = 0;
				count = garmentList.Count;
			
	
				string disp_str = "";
				// The table text is a format string filled with the count; for example, 3 garments
				// puts 3 into its placeholder.
				GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_GARMENT_TEXT" );
				disp_str = table.text;
				// A count of exactly 22 swaps in the other table text before formatting.
				if( count == 22 ){
					disp_str = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_GARMENTMAX_TEXT" ).text;
				}
				disp_str = string.Format( disp_str, count );
			
				garment_text_.text = disp_str;
			}

			/// <summary>
			/// 入れ墨表示を制御
			/// </summary>
			private void garmentView( bool flag ){
				// The object is shown only when requested and the arcana has at least one garment.
				if( arcana == null ) flag = false;
				else if( arcana.garments == null ) flag = false;
				else if( arcana.garments.Count == 0 ) flag = false;
				
				garment_obj_.SetActive( flag );
			}
			
			/// <summary>
			/// スキル内容表示
			/// </summary>
			public override void UseSkill(){
				base.UseSkill();

				// After the base skill use, the usable-skill indicator is hidden.
				use_skill_obj.SetActive( false );
			}

			/// <summary>
			/// スキル表示更新
			/// </summary>
			public override void RefreshDisplay( bool use_skill_continue = true ){
				// The indicator state is read before the base refresh so it can be restored
				// afterwards.
				bool flag = use_skill_obj.activeSelf;
				
				// The base is always asked to continue, whatever argument this method got.
				base.RefreshDisplay( true );

				use_skill_obj.SetActive( false );

				// The indicator comes back through UseArcanaSkill only when the caller allows it
				// and it was shown before the refresh.
				if( use_skill_continue == true ){
					if( flag == true ){
						UseArcanaSkill( true );
					}
				}
			}

			/// <summary>
			/// スキル表示更新:スキル発動可能中なら争奪戦のみ描画します
			/// </summary>
			public override void UseArcanaSkill( bool isUseSkill )
			{
				base.UseArcanaSkill(isUseSkill);
				
				use_skill_obj.SetActive(isUseSkill);
			}
			
			/// <summary>
			/// 戦闘開始
			/// </summary>
			public void BattleStart(){
				// Switches the cached position tween to the wait curve and loops it for idle
				// motion during battle.
				tween_pos.animationCurve	= animation_data.wait_pos;
				tween_pos.style				= UITweener.Style.Loop;
			}
		
			/// <summary>
			/// 入力競合当たり判定の有効化
			/// </summary>
			public void SetColliderEnable( bool in_enable ){
				card_collider.enabled = in_enable;
			}
		
			/// <summary>
			/// エントリーアニメーション
			/// </summary>
			public override void EntryAnimation(){
				// Marks an entry in progress so that EntryAnimation_finish acts when its delayed
				// call fires.
				is_entry = true;
				tween_pos					= UITweener.Begin<TweenPosition>( card.gameObject, 1.7f );
				tween_pos.animationCurve	= animation_data.entry_pos;
				
				Vector3 vec					= card.transform.position;

				// The resting position saved here is the target CutEntryAnimation tweens back to.
				default_pos = new Vector3( vec.x, vec.y, vec.z );
				
				// Start offset is 700, negated in reversed battles; for a transform Y of 100,
				// from.y is -600 normally and 800 when reversed.
				float range	= 700f;
				if( AppGameData.temporary.arcana_battle_container.battle_environment.reverse ){
					range *= -1f;
				}

				tween_pos.from.y			= base.transform.position.y - range;
				tween_pos.from.x				= base.transform.position.x;
				tween_pos.to.y				= vec.y;
				tween_pos.to.x				= vec.x;

				// The card is first placed at Y equal to the offset, with its X unchanged, before
				// the tween is enabled.
				vec.y						= range;

				card.transform.position		= vec;

				tween_pos.enabled			= true;
				
				// The finish call is delayed by the same 1.7 seconds as the tween.
				Invoke( "EntryAnimation_finish", 1.7f );
			}
			
			/// <summary>
			/// エントリーアニメーションを演出削除で終わらせる
			/// </summary>
			public void CutEntryAnimation(){
				// Tweens from the card's current position to default_pos over 0.2 seconds;
				// default_pos is set only by EntryAnimation, so that must have run first.
				is_entry = true;
				tween_pos					= UITweener.Begin<TweenPosition>( card.gameObject, 0.2f );
				tween_pos.animationCurve	= animation_data.entry_pos;

				tween_pos.from.y			= card.transform.position.y;
				tween_pos.from.x			= card.transform.position.x;
				tween_pos.to.y				= default_pos.y;
				tween_pos.to.x				= default_pos.x;

				tween_pos.enabled			= true;
				
				// If EntryAnimation's delayed call is still pending, the is_entry guard in
				// EntryAnimation_finish lets only the first finish do its work.
				Invoke( "EntryAnimation_finish", 0.2f );
			}

			/// <summary>
			/// エントリーアニメーションの終了
			/// </summary>
			private void EntryAnimation_finish(){
				// The first finish clears is_entry, enables the death sound, moves the effect
				// object onto the card and syncs the skill display.
				if( is_entry ){
					is_entry = false;
					is_se = true;
					effect_arcana.transform.position = card.transform.position;
					SyncSkill( true );
				}
			}
		
			/// <summary>
			/// 攻撃モーション
			/// </summary>
			public override void MoveAttackAnimation(){
				tween_pos					= UITweener.Begin<TweenPosition>( card.gameObject, 0.9f );
				tween_scale					= UITweener.Begin<TweenScale>( card.gameObject, 0.9f );
				
			
				// 敵アルカナ座標を取得して移動ベクトルに加算
				Vector3 vec					= battle_.enemy_arcana.transform.position - card.transform.position;
				vec	*= 170.4f;
				
				tween_pos.animationCurve	= animation_data.move_attack_pos;
				tween_pos.style				= UITweener.Style.Once;
				
				tween_pos.from.y			= base.transform.position.y;
				tween_pos.from.x				= base.transform.position.x;
				tween_pos.to.y				= vec.y;
				tween_pos.to.x				= vec.x;
				
				// アニメーション後に待機状態へ
				tween_pos.onFinished.Add(new EventDelegate( new EventDelegate.Callback(WaitAnimation) ) );
				
				tween_pos.enabled			= true;

				tween_scale.animationCurve	= animation_data.move_attack_scale;
				tween_scale.style			= UITweener.Style.Once;
				
				// Scale goes from 0 to 1 along the attack scale curve during the strike.
				tween_scale.from.y			= 0f;
				tween_scale.from.x			= 0f;
				tween_scale.to.y			= 1f;
				tween_scale.to.x			= 1f;
				
				tween_scale.enabled			= true;
			
				// AttackAnimation makes the same effect call but passes 0.3 instead of 0.2 as its
				// first value.
				effect_arcana.Play( 0f + 0.2f, 0.7f + 0.8f + 0.2f, 0.01f );
			}
		
			/// <summary>
			/// 攻撃
			/// </summary>
			public override void AttackAnimation(){
				effect_arcana.Play( 0f + 0.3f, 0.7f + 0.8f + 0.2f, 0.01f );
			}
		
			/// <summary>
			/// 回避
			/// </summary>
			public override void AvoidAnimation(){
				tween_pos					= UITweener.Begin<TweenPosition>( card.gameObject, 0.4f );
				tween_scale					= UITweener.Begin<TweenScale>( card.gameObject, 0.4f );
				
			
				// 敵アルカナ座標を取得して移動ベクトルから減算
				Vector3 vec					= battle_.enemy_arcana.transform.position - card.transform.position;
				// The negative factor points the target away from the enemy, and X is 0 at both
				// ends, so only Y carries the dodge.
				vec	*= -170.4f;
				
				tween_pos.animationCurve	= animation_data.avoid_pos;
				tween_pos.style				= UITweener.Style.Once;
				
				tween_pos.from.y			= base.transform.position.y;
				tween_pos.from.x				= 0f;
				tween_pos.to.y				= vec.y;
				tween_pos.to.x				= 0f;
				
				tween_pos.enabled			= true;
				
				// アニメーション後に待機状態へ
				tween_pos.onFinished.Add(new EventDelegate( new EventDelegate.Callback(WaitAnimation) ) );
				
				// 回避表示を反転する
				arcana_info.Reverse();
				string str = GameTextBank.GameTextList.GetTable( "Battle", "BATTLE_TEXT_03" ).text;
				arcana_info.ResetText();
				arcana_info.SetText( str );
			
				tween_scale.from.y			= 1f;
				tween_scale.from.x			= 1f;
				tween_scale.to.y			= 1f;
				tween_scale.to.x			= 1f;
				
				// 回避SE
				CRI.AtomAudioPlayer.Play("BATTLE_AVOID",false,false);
			}
		
			/// <summary>
			/// ダメージ
			/// </summary>
			public override void DamageAnimation(){
				// Shakes the card locally by 0.02 and 0.03 for 0.2 seconds, then calls
				// WaitAnimation on this object.
				Hashtable hashtable = new Hashtable ();
				hashtable.Add ("islocal",true);
				hashtable.Add ("x",0.02f);
				hashtable.Add ("y",0.03f);
				hashtable.Add ("time",0.2f);
				hashtable.Add ("oncomplete","WaitAnimation");
				hashtable.Add ("oncompletetarget",this.gameObject);
				iTween.ShakePosition (card.gameObject,hashtable);
			}
		
			/// <summary>
			/// 死亡処理
			/// </summary>
			public override void Die( bool isDie )
			{
				// The weak effect is switched off on death and on otherwise, before the prophecy
				// check, so it changes in every case.
				if (isDie)
				{
					card.card.WeekEffctActive(false);
				}
				else
				{
					card.card.SetActiveWeekEffect(true, card.arcana_data);
				}

				// During prophecy play, the support call, base death handling, look change and
				// resets below are all skipped.
				if( AppGameData.temporary.arcana_battle_container.prophecy_play ){
					return;
				}
				
				
				// The support standby is requested at most once per object, since nothing here
				// clears is_call_Support.
				if( isDie && is_call_Support == false ){
					battle_.simulater.SupportStandby();
					is_call_Support = true;
				}
				
				base.Die(isDie);
				
				
				SetDieMatelial( isDie );
				
				if(isDie){
					
					
					// The death sound plays only after an entry has finished, because is_se is
					// false until then.
					if( is_se )
						CRI.AtomAudioPlayer.Play("BATTLE_MY_ARCANA_DIE",false,false);
					
					// 集めたスキルポイントをリセット
					parameter.SetCurrentSkillPoint( 0 );
					// Current, temporary and total skill points are all zeroed, so the card
					// restarts from nothing if revived.
					parameter.SetTempSkillPoint( 0 );
					parameter.SetSkillPoint( 0 );
					// 獲得済み＆候補のスキルをリセット
					parameter.receive_skills.Clear();
					parameter.t_receive_skills.Clear();
					
					// アルカナバフステータスをリセットする
					ResetBuffStatus();
					
					SetActiveUseSkill(false);
					SetDisplayStatus();
					
					// 表示をリフレッシュしておく(なくても良いとは思うのですが)
					RefreshDisplay(false);
					
				}
				
				// The effect object is told the death state with the card's position, whether the
				// card died or revived.
				effect_arcana.SetDieMode( isDie, card.transform.position );


				}
		
			/// <summary>
			/// 死亡標準を元に戻す
			/// </summary>
			public override void SetDieMatelial( bool is_die )
			{
				// The dead look sets the monotone flag to 1 and moves every frame sprite onto the
				// mono atlas; the living look sets it back to 0, resets the alpha range and
				// restores atlas_.
				if( is_die )
				{
					card.texture_.material.SetFloat("_MonoToneOn",1);
					card.texture_.material.SetFloat("_ToneVolume",1);
					card.texture_.material.SetFloat("_CutOut",1);
					// バトルタイプが呪い剥がしの時は寂れるだけで終了にする(フリーズ阻止条項)
					if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)Academy.GameData.BattleType.Special)
						SetActiveUseSkill(false);
					for(int i=0;i<card_frame.Count;i++)
						card_frame[i].atlas = mono_atlas_;
				}
				else{
					card.texture_.material.SetFloat("_MonoToneOn",0);
					card.texture_.material.SetFloat("_ToneVolume",1);
					card.texture_.material.SetFloat("_CutOut",1);
					card.texture_.material.SetFloat("_AlphaRange",1);
					for(int i=0;i<card_frame.Count;i++)
						card_frame[i].atlas = atlas_;
				}
				
				// っとぅるっとぅるっとぅるとぅる
				card.texture_.depth += 1;
				card.texture_.depth -= 1;
				card.texture_.Update();
				card.texture_.MarkAsChanged();
				parrentUIPanel.Refresh();
			}
			
			/// <summary>
			/// 死亡標準を元に戻す
			/// </summary>
			public override void SetDieMatelialViewOnly( bool is_die )
			{
				// Same look switch as SetDieMatelial but without the Special-battle skill hiding
				// or the depth change, and it also updates the effect object's die mode.
				if( is_die )
				{
					card.texture_.material.SetFloat("_MonoToneOn",1);
					card.texture_.material.SetFloat("_ToneVolume",1);
					card.texture_.material.SetFloat("_CutOut",1);
					for(int i=0;i<card_frame.Count;i++)
						card_frame[i].atlas = mono_atlas_;
				}
				else{
					card.texture_.material.SetFloat("_MonoToneOn",0);
					card.texture_.material.SetFloat("_ToneVolume",1);
					card.texture_.material.SetFloat("_CutOut",1);
					card.texture_.material.SetFloat("_AlphaRange",1);
					for(int i=0;i<card_frame.Count;i++)
						card_frame[i].atlas = atlas_;
				}
				
				card.texture_.Update();
				card.texture_.MarkAsChanged();
				effect_arcana.SetDieMode( is_die, card.transform.position );
				parrentUIPanel.Refresh();
			}
		
			/// <summary>
			/// プレイヤー選択アイコンの表示
			/// </summary>
			public override void ActiveSelectIcon( bool active, bool alpha = false )
			{
				// With active true and alpha false, the arrow is active but fully transparent.
				base.ActiveSelectIcon( active, alpha );
				
				arrow.SetActive( active );
				arrow.GetComponent<UISprite>().alpha = alpha ? 1:0;
			}
			
			/// <summary>
			/// スキル発動可能オブジェクトの表示
			/// </summary>
			public override void ActiveUseSkillIcon( bool active )
			{
				// The skill-max effect is shown whenever the usable icon is off; the usable
				// indicator is only ever turned on here.
				base.ActiveUseSkillIcon( active );
				
				skill_max_ef.SetActive (!active);
				
				if( active ){
					SetActiveUseSkill( active );
				}
			}
			
			/// <summary>
			/// スキル発動可能オブジェクトの表示
			/// </summary>
			public void SetActiveUseSkill( bool active )
			{
				use_skill_obj.SetActive( active );
	
			}
		
			/// <summary>
			/// スキルMAXオブジェクトの表示
			/// </summary>
			public override void ActiveSkillMaxIcon( bool active, bool use_skill )
			{
				// The base gets the indicator's real state rather than the use_skill argument.
				base.ActiveSkillMaxIcon( active, GetUseSkillActivate() );
			
				// Active and not usable shows the effect, active and usable hides it, and inactive
				// hides it.
				if( active && !use_skill ){
					skill_max_ef.SetActive(active);
				}else if( active && use_skill ){
					skill_max_ef.SetActive(false);
				}else{
					skill_max_ef.SetActive(active);
				}
			}
			
			/// <summary>
			/// スキル発動オブジェクトの取得
			/// </summary>
			public override bool GetUseSkillActivate(){ return use_skill_obj.activeSelf; }
			
			/// <summary>
			/// クリティカル！！！
			/// </summary>
			public override void PlayCritical()
			{
				
				base.PlayCritical();
			
				CRI.AtomAudioPlayer.Play("BATTLE_CRITICAL_BEFORE",false,false);
				
				// The flash object is switched on here; the three toggles at 0.05, 0.1 and 0.15
				// seconds turn it off, on and off, so it ends hidden.
				critical_obj.SetActive(true);
				
				Invoke("CriticalSE",0.1f);
				
				Invoke("CriticalFlash",0.05f);
				Invoke("CriticalFlash",0.1f);
				Invoke("CriticalFlash",0.15f);
				
			}
			
			
			/// <summary>
			/// 覚醒立ち絵をロードする
			/// </summary>
			public override IEnumerator LoadArousalTexture()
			{
				// Stays false until the texture is loaded and assigned at the end.
				ArousalTexture_loaded = false;
	
				ArousalTextureDestry();
				int id = arcana.id;
				
				// 戦闘中に仮変身しているかどうか
				bool is_lock = false;
				// A positive dispArcanaId means a temporary transformation, so that arcana's image
				// is used in its locked form.
				if( 0 < arcana.dispArcanaId ){
					is_lock = true;
					// 変身後のアルカナを再生
					id = arcana.dispArcanaId;
				}
				
				// フレンド戦でレア絵柄を出さない
				if( isFriend_ == true ){
					is_lock = true;
				}
				
				string tex_name = GameSystem.arcana_manager.GetArcanaUpSpriteName(id, is_lock);
				// Waits until the binder has loaded the file bytes under tex_name.
				yield return StartCoroutine(GameSystem.binder.LoadFile(this, tex_name));                    
				// The 0x0 texture is resized by LoadImage; Apply(true, true) updates mipmaps and
				// makes the texture no longer readable from script.
				arousal_texture_ = new Texture2D (0,0,TextureFormat.ARGB32,false);
				arousal_texture_.LoadImage(GameSystem.binder.load_files[tex_name]);
				arousal_texture_.Apply(true,true);
				
				battle_.effect_manager.arousal_chara_material.mainTexture = arousal_texture_;
				
				// Once the texture has been built, the loaded bytes are removed from the binder.
				GameSystem.binder.RemoveFile( tex_name );
		
				ArousalTexture_loaded = true;
			}
		
			/// <summary>
			/// 覚醒立ち絵テクスチャ破棄
			/// </summary>
			public override void ArousalTextureDestry()
			{
				// 覚醒テクスチャを破棄
				if( arousal_texture_ != null ){
					// The reference is nulled after Destroy, so repeated calls do nothing.
					Destroy( arousal_texture_ );
					arousal_texture_ = null;
				}
			}
		
			/// <summary>
			/// ステータスオブジェクトの表示
			/// </summary>
			public void ActiveStatusObject( bool in_active )
			{
				skill_object	.SetActive( in_active );
				hp_object		.SetActive( in_active );
				name_object		.SetActive( in_active );
				
				// Garment visibility follows the status objects but also needs at least one
				// garment.
				garmentView( in_active );
			}
		
			/// <summary>
			/// アルカナデータをセットする
			/// </summary>
			public void SetArcanaData( int index, Parameter param )
			{
				// battle_id is written after the clone, so it lands on this object's copy of the
				// parameters.
				SetParameterClone(param);
				UpdateParameter();
				InterfaceDisplay(true);
			
				parameter.battle_id = index;
				
				SetReversePosition();
				SetReverseRotation();
			}
		
			/// <summary>
			///　逆転の場合の位置を設定 
			/// </summary>
			public override void SetReversePosition(){
			}
			
			
			/// <summary>
			/// コリティカルフラッシュ
			/// </summary>
			private void CriticalFlash(){
				// Each call flips the critical object's active state.
				critical_obj.SetActive( !critical_obj.activeSelf );
			}
			
			
			/// <summary>
			/// クリティカルSE
			/// </summary>
			private void CriticalSE(){
				CRI.AtomAudioPlayer.Play("BATTLE_ARCANA_CRITICAL",false,false);
			}
			
			/// <summary>
			/// ステータスオブジェクトオン
			/// </summary>
			private void StatusObjectOn(){
				ActiveStatusObject( true );
				SetColliderEnable( true );
				
				// Saves the resting Y after the entry tween so callers can read it back through
				// old_position_y.
				old_position_y_ = base.transform.position.y;
			}
			
			/// <summary>
			/// マテリアルチェック
			/// </summary>
			private void UpdateMatelial(){
				
				// Same look switch as SetDieMatelial, chosen by current HP; zero or below gives
				// the dead look, and prophecy play skips it.
				if( AppGameData.temporary.arcana_battle_container.prophecy_play ){
					return;
				}
				
				bool flag = false;
				if( parameter.current_hp <= 0 ){
					flag = true;
				}
				
				if( flag )
				{
					card.texture_.material.SetFloat("_MonoToneOn",1);
					card.texture_.material.SetFloat("_ToneVolume",1);
					card.texture_.material.SetFloat("_CutOut",1);
					if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == (int)Academy.GameData.BattleType.Special)
						SetActiveUseSkill(false);
					for(int i=0;i<card_frame.Count;i++)
						card_frame[i].atlas = mono_atlas_;
				}
				else{
					card.texture_.material.SetFloat("_MonoToneOn",0);
					card.texture_.material.SetFloat("_ToneVolume",1);
					card.texture_.material.SetFloat("_CutOut",1);
					card.texture_.material.SetFloat("_AlphaRange",1);
					for(int i=0;i<card_frame.Count;i++)
						card_frame[i].atlas = atlas_;
				}

				// っとぅるっとぅるっとぅるとぅる
				card.texture_.depth += 1;
				card.texture_.depth -= 1;
				card.texture_.Update();
				card.texture_.MarkAsChanged();
				effect_arcana.SetDieMode( flag, card.transform.position );
				parrentUIPanel.Refresh();
			}
			
			/// <summary>
			/// 更新
			/// </summary>
			protected override void OnUpdate(){
				// Nothing runs until a parameter set exists.
				if( parameter == null ) return;
				
				base.OnUpdate();
				
				// The skill-max balloon appears only on the change from not max to max, and only
				// when skill balloons are enabled; the flag resets once the skill is no longer
				// max.
				if( skill_isUpdate ){
					if( GetSkillMax() ){
						if( is_skill_max_ == false ){
							is_skill_max_ = true;
							if( battle_.isSkillBalloonView ){
								arcana_info.SkillMax();
								arcana_info.Reverse();
							}
						}
					}else{
						is_skill_max_ = false;
					}
				}
				
				// Refreshes the parent panel on the timer described at refreshTime.
				currentWait += Time.deltaTime;
				if(currentWait > refreshTime)
				{
					currentWait = 0f;
					parrentUIPanel.Refresh();
				}
			}
			
			/// <summary>
			/// おやじくんの表示
			/// </summary>
			public void ViewHelpIcon( bool flag ){
				arcana_card_.GetHelpObj().SetActive( flag );
			}
			
			/// <summary>
			/// 消去
			/// </summary>
			protected override void OnDestroy(){
				// Destroys the material Preparation created and the arousal texture, then clears
				// the frame list.
				base.OnDestroy();
				
				// カードマテリアルも消しておく
				if(card != null)
					if(card.texture_ != null)
						Destroy( card.texture_.material );
				
				// 覚醒テクスチャを破棄
				ArousalTextureDestry();
				
				if( card_frame != null ){
					card_frame.Clear();
				}
			}
		
		}


		/// <summary>
		/// アルカナ情報
		/// </summary>
		public class ArcanaInfomation : MonoBehaviour
		{
			/// <summary>
			/// 吹き出し（背景）
			/// </summary>
			[SerializeField]
			private GameObject					main_obj_;
		
	        /// <summary>
	        /// Optional balloon background; its width is 90 for plain text and 150 for skill max.
	        /// </summary>
	        [SerializeField] private UISprite pop_sprite_;

			/// <summary>
			/// 説明テキスト
			/// </summary>
			[SerializeField]
			private UILabel						label_;
				
			/// <summary>
			/// スキルMAXオブジェクト
			/// </summary>
			[SerializeField]
			private GameObject					skill_max_;

			/// <summary>
			/// 表示完了時間
			/// </summary>
			private float						delay_;								// >>処理中間データ
		
			/// <summary>
			/// 表示完了時間
			/// </summary>
			private const float					delay_time_ = 0.4f;					// <<固定値

			/// <summary>
			/// 可視中？
			/// </summary>
			private bool						view_flag_;							// >>処理中間データ
			
			/// <summary>
			/// 表示完了時間
			/// </summary>
			[SerializeField]
			private float		 				start_wait_ = 0.3f;					// <<入力情報

			/// <summary>
			/// テキスト列のストック
			/// </summary>
			private List<string>				texts_ = new List<string>();		// >>処理中間データ

			/// <summary>
			/// 可視中？
			/// </summary>
			public bool is_visible {
				get {
					// Also true while a display timer is still counting, including the negative
					// start set by SkillMax.
					return view_flag_ || delay_ != 0f;
				}
			}
			
			/// <summary>
			/// テキストをセット
			/// </summary>
			public void SetText( string text ){
				// The first text is shown at once; later texts are queued until Update ends the
				// current one.
				if( view_flag_ == false ){
					label_.text = text;
					view_flag_ = true;
					
				if( pop_sprite_ != null )
					pop_sprite_.width = 90;

				}else{
					texts_.Add( text );
				}
			}
		
			/// <summary>
			/// スキルMAXをセットします
			/// </summary>
			public void SkillMax(){
				// Shows the balloon at once with the label hidden.
				skill_max_.SetActive(true);
				main_obj_.SetActive(true);
				label_.enabled = false;
				
				if( pop_sprite_ != null ){
	            pop_sprite_.width = 150;
				}
				// スキルMAXの営業時間を、通常+遅延の時間に戻しておく
				delay_ = -delay_time_ * 2;
			}

			/// <summary>
			/// ストックしているテキストを破棄
			/// </summary>
			public void ResetText(){
				// Only the queue is cleared; the text already shown stays until its timer ends.
				texts_.Clear();
			}
			
			/// <summary>
			/// 更新
			/// </summary>
			private void Update(){
				// When nothing is shown or pending, Update does no work.
				if( view_flag_ == false && main_obj_.activeSelf == false && skill_max_.activeSelf == false )
					return;

				// 表示時間が過ぎたら実体を表示
				delay_ += Time.deltaTime;
				// For plain text, the balloon appears after start_wait_ (0.3 seconds by default)
				// and closes once delay_ passes 0.7.
				if( delay_ >= start_wait_ ){
					main_obj_.SetActive( true );
				}
				
				// 表示が終了したらオフる
				if( delay_ > delay_time_ + start_wait_ ){
					
					// Restores the label hidden by SkillMax.
					if( skill_max_.activeSelf ){
						skill_max_.SetActive( false );
						label_.enabled = true;
					}
					
					delay_ = 0f;
					view_flag_ = false;
					
					// Takes the next queued text or hides the balloon.
					ChageText();
				}
			}
			
			/// <summary>
			/// 反転
			/// </summary>
			public void Reverse(){
				// 回転をマイナスかける
				Quaternion rot = label_.transform.localRotation;
				// The value goes straight into the quaternion's z component, not into an Euler
				// angle; ReReverse writes 0 there to undo it.
				label_.transform.localRotation = new Quaternion( rot.x, rot.y, -180f, rot.w );
			
				// スキルMAXオブジェクト
				rot = skill_max_.transform.localRotation;
				skill_max_.transform.localRotation = new Quaternion( rot.x, rot.y, -180f, rot.w );
				
				// 土台も回転をマイナスかける
				rot = transform.localRotation;
				transform.localRotation = new Quaternion( rot.x, rot.y, -180f, rot.w );
			}
			
			/// <summary>
			/// 反転を解除
			/// </summary>
			public void ReReverse(){
				// 回転をゼロに戻す
				Quaternion rot = label_.transform.localRotation;
				label_.transform.localRotation = new Quaternion( rot.x, rot.y, 0f, rot.w );
				
				// スキルMAXオブジェクト
				rot = skill_max_.transform.localRotation;
				skill_max_.transform.localRotation = new Quaternion( rot.x, rot.y, 0f, rot.w );
				
				// 土台も回転をゼロに戻す
				rot = transform.localRotation;
				transform.localRotation = new Quaternion( rot.x, rot.y, 0f, rot.w );
			}

			/// <summary>
			/// 座標をセット
			/// </summary>
			public void SetPosition( Vector3 in_pos ){
				// Sets the local position, so the value is relative to the parent.
				transform.localPosition = in_pos;
			}
			
			/// <summary>
			/// 消去
			/// </summary>
			private void OnDestroy(){
				// Drops the serialized references and empties the queue.
				main_obj_			= null;
				pop_sprite_			= null;
				label_				= null;
				skill_max_			= null;
				texts_.Clear();
			}
			
			/// <summary>
	        /// テキストを補充
			/// </summary>
			private void ChageText(){
				// Moves the oldest queued text into the label; the main object stays active, so
				// Update times this text the same way. With nothing queued, hiding the balloon
				// brings Update back to idle.
				if( texts_.Count > 0 ){
					label_.text = texts_[0];
					texts_.RemoveAt(0);
				
				if( pop_sprite_ != null )
						pop_sprite_.width = 90;

				}else{
					// テキストが無いのでオブジェクトを非表示にして終了
					main_obj_.SetActive( false );
				}
			}
		}
	}
}
