/*
 * Sets up the grimoire member selection screen and later switches it to tarot selection. Start
 * calls Initialize, which runs load as a coroutine. load decodes the start-text texture into
 * material_start, waits for the scene controller, creates the arcana selection and character
 * popup, starts the background movie, and marks the shared battle container as a story grimoire
 * battle. It then waits for deck selection and the fade-in before showing the selection.
 * TarotSelect fades out, builds the book effect and a second selection, copies the first
 * selection's callbacks onto it, and fades back in; _dest releases what was created when the
 * object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// グリモアで仲間を選ぶ場合
	/// </summary>
	/// <remarks>
	/// 新規でc#に移行。
	/// </remarks>
	public class GrimoireMemberSelectController : Academy.Common.SceneControllerBase
	{
		[SerializeField] BattleArcanaSelect					prefab_arcanaselect_;
		[SerializeField] BattleArcanaSelect					tarot_select_prefab_;		// タロットを引くとき
		[SerializeField] ArcanaBattleSkillEffect			effect_manager_prefab_;
		[SerializeField] SelectCharaPopup					prefab_charapopup_;
		/// <summary>
		/// Receives tex_start_ as its main texture in load; _dest clears that reference after
		/// destroying the texture.
		/// </summary>
		[SerializeField] Material							material_start;				// 開始の文字の画像出力先
		[SerializeField] MoviePlayer						movie_player_prefab_;
		[SerializeField] GameObject							goto_effect_;				// 行く時のエフェクト

		/// <summary>
		/// Created in load; TarotSelect_ later takes its push callbacks for the tarot selection.
		/// </summary>
		private BattleArcanaSelect							arcanaselect_;				// アルカナ選択クラス操作
		private SelectCharaPopup							chara_popup_;				// キャラクターステータス

		private Texture2D									tex_start_		= null;		// 開始の文字のテクスチャー
		private Texture2D									tex_book_		= null;		// 本のテクスチャー
		private MoviePlayer									movie_player = null;	// 背景

		public BattleArcanaSelect arcanaSelect(){ return arcanaselect_; }
		public SelectCharaPopup chara_popup{ get { return chara_popup_; } }
		/// <summary>
		/// Stays null until TarotSelect_ creates it, so _dest must check it before closing.
		/// </summary>
		public BattleArcanaSelect tarot_select{ get; private set; }	// タロットを引くとき
		public ArcanaBattleSkillEffect effect_manager{ get; private set; }	// 本を開いたときのエフェクト

		/// <summary>
		/// 開始時の処理
		/// </summary>
		/// <returns></returns>
		public void Start(){
			Initialize();
		}

		public override void Initialize(){
			base.Initialize();
			// load runs as a coroutine, so Initialize returns before any loading has finished.
			StartCoroutine(load());
		}

		public override void Final ()
		{
			base.Final ();
		}

		public override void ChangeScene()
		{
			base.ChangeScene();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Runs after the base teardown and releases the objects, textures and movie this
			// controller created.
			_dest();
		}

		/// <summary>
		/// クリア処理
		/// </summary>
		private void _dest()
		{
			// Each reference is null-checked because destruction can happen before load or
			// TarotSelect_ has created it.
			if(arcanaselect_ != null){	arcanaselect_.Close();	}
			if(tarot_select != null){	tarot_select.Close();	}
			if(effect_manager != null){	effect_manager.Close();	}
			if(tex_start_ != null){	Object.Destroy(tex_start_);	tex_start_ = null;	}
			if(tex_book_ != null){	Object.Destroy(tex_book_);	tex_book_ = null;	}
			if(movie_player != null){	Object.Destroy(movie_player.gameObject);	movie_player = null;	}
			if(material_start){	material_start.mainTexture = null;	material_start = null;	}

			arcanaselect_ = null;
			tarot_select = null;
		}

		/// <summary>
		/// 読み込み(アセットバンドル出なく内部リソースから読み込む:例外)
		/// </summary>
		/// <returns></returns>
		private IEnumerator load(){
			// Frees assets that are no longer referenced before this screen loads its own.
			Resources.UnloadUnusedAssets();

			// 開始と書かれている文字テクスチャ読み込み
			tex_start_ = new Texture2D( 1, 1, TextureFormat.ARGB32, false );
			// The 1x1 texture only holds a place; LoadImage resizes it to the decoded image.
			string file_name = TextureList.GetFileName( "BATTLE_START" );
			// LoadFile stores the bytes in binder.load_files under file_name; RemoveFile is called
			// once LoadImage has decoded them.
			yield return StartCoroutine(GameSystem.binder.LoadFile( this, file_name ) );
			yield return tex_start_.LoadImage( GameSystem.binder.load_files[file_name] );
			GameSystem.binder.RemoveFile(file_name);

			material_start.mainTexture = tex_start_;

			// Polls once per frame and does not go on to pooling or object creation until
			// scene_controller exists.
			while( GameSystem.scene_controller == null)
			{
				yield return new WaitForEndOfFrame();
			}

			PoolCreate( "GrimoireMemberSelect", gameObject, false );

			arcanaselect_ = CreateObjcet <BattleArcanaSelect>(prefab_arcanaselect_, GameSystem.center_anchor);
			chara_popup_ = CreateObjcet <SelectCharaPopup>(prefab_charapopup_, GameSystem.center_anchor);

			yield return StartCoroutine(loadBG());

			// バトルの状況設定
			if (AppGameData.temporary.arcana_battle_container == null) {
				AppGameData.temporary.arcana_battle_container = new GameData.ArcanaBattleContainer();
			}
			AppGameData.temporary.arcana_battle_container.battle_environment.battle_type  = (int)GameData.BattleType.Story;
			AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode = (int)GameData.BattleMode.Grimoire;
			AppGameData.temporary.arcana_battle_container.battle_environment.tarot_select = false;

			// 敵格納
			AppGameData.temporary.arcana_battle_container.clearEnemy();

			arcanaselect_.Preparation(null);

			// Gives the selection and the popup a reference back to this controller.
			arcanaselect_.grimoire = this;
			arcanaselect_.push_select_back = null;
			// The first selection has no back callback and shows no back button.
			arcanaselect_.visibleBack(false);

			chara_popup_.Preparation(null);
			// Depths layer the screens: the book effect uses 15, this popup 22 and the tarot
			// selection 23.
			chara_popup_.SetPanelDepth(22);
			chara_popup_.grimoire = this;
			chara_popup_.setMeltyTexture();
			chara_popup_.Hide(BattleObjectBase.HideStates.Hide);

			// The callback only sets this local flag, and the loop below polls it each frame; if
			// the callback never runs, load never ends.
			bool end_deck_select = false;
			arcanaselect_.StartLoadDeckSelect(
				delegate {
					end_deck_select = true;
                }
			);

			while(end_deck_select == false) { 	yield return null; }

			// The selection is shown only after IsFade reports that the fade has finished.
			GameSystem.fade_controller.FadeIn( 5, 0f, 0.3f, new Color(0, 0, 0, 0 ), false );
			while(GameSystem.fade_controller.IsFade())
			{
				yield return new WaitForEndOfFrame();
			}

			// 枠と開始とが出る
			arcanaselect_.Hide(BattleObjectBase.HideStates.Display);
		}

		/// <summary>
		/// 背景の読み込み
		/// </summary>
		/// <returns>The BG.</returns>
		private IEnumerator loadBG()
		{
			// Places the movie under the center anchor at z 1 and panel depth -1. It plays only if
			// SetFile succeeds; otherwise the coroutine ends at once, and movie_player is still
			// kept so that _dest destroys it.
			movie_player = Object.Instantiate(movie_player_prefab_) as MoviePlayer;
			movie_player.transform.parent = GameSystem.center_anchor;
			movie_player.transform.localScale = Vector3.one;
			movie_player.transform.localPosition = new Vector3(0f, 0f, 1f);
			{
				var use_name = "BG_grimoire.usme";
				if(movie_player.SetFile( null, System.IO.Path.Combine(CRI.BindModule.installTargetPath, use_name), CriManaPlayer.SetMode.Continue, null)){
					movie_player.SetPanelDepth(-1);
					movie_player.Prepare(true);
					movie_player.Play();
					movie_player.SetReverse(false, false);
					// Checks once per frame and returns only after the player reports Playing.
					while(true){ if(movie_player.status == CriManaPlayer.Status.Playing){ break; }		yield return 0; }
				}
			}
		}

		/// <summary>
		/// Parents the new instance under root and resets its scale to one; its position is not
		/// changed here.
		/// </summary>
		private T CreateObjcet <T>(T prefab, Transform root) where T : BattleObjectBase
		{
			T obj = Object.Instantiate <T>(prefab);
			obj.transform.parent = root;
			obj.transform.localScale = Vector3.one;

			return obj;
		}

		/// <summary>
		/// タロットの行く場合のエフェクト
		/// </summary>
		/// <returns></returns>
		public void CreateGotoEff()
		{
			// Reuses one scene object: it is detached to the scene root, shown, and hidden again
			// 1.3 seconds later by invisible_GotoEff.
			goto_effect_.SetActive(true);
			goto_effect_.transform.parent = null;
			goto_effect_.transform.localPosition = Vector3.zero;
			goto_effect_.transform.localScale = Vector3.one;

			// 1.3秒後に消す
			Invoke ("invisible_GotoEff", 1.3f);

			// 音の再生
			CRI.AtomAudioPlayer.Play("BATTLE_RINSEN_EFFECT", false);
		}

		/// <summary>
		/// Called by name through Invoke, so renaming it stops the effect from being hidden.
		/// </summary>
		void invisible_GotoEff ()
		{
			goto_effect_.SetActive(false);
		}

		/// <summary>
		/// タロットの行く場合の処理
		/// </summary>
		/// <returns>The rainbow selection.</returns>
		public void TarotSelect()
		{
			// Set before the coroutine starts, so the environment already has the tarot flag while
			// the transition runs.
			AppGameData.temporary.arcana_battle_container.battle_environment.tarot_select = true;

			StartCoroutine(TarotSelect_());
		}

		private IEnumerator TarotSelect_()
		{
			var use_arcana_select = arcanaselect_;

			// NextLayer here and BackLayer at the end bracket the whole transition.
			GameSystem.button_controller.NextLayer();
			GameSystem.fade_controller.FadeOut( 500, 1f, 0.3f, new Color(0, 0, 0, 0 ) );
			// Waits the same 0.3 seconds given as the fade time.
			yield return new WaitForSeconds(0.3f);		// FadeOut処理は色を抜くだけなのでTime分待つ

			// 消す
			use_arcana_select.Hide(BattleObjectBase.HideStates.Hide);
			// 本の起動
			effect_manager = CreateObjcet <ArcanaBattleSkillEffect>(effect_manager_prefab_, GameSystem.center_anchor);
			effect_manager.Preparation(null);
			effect_manager.Hide(BattleObjectBase.HideStates.Hide);
			effect_manager.SetPanelDepth(15);

			// アルカナ選択
			tarot_select = CreateObjcet <BattleArcanaSelect>(tarot_select_prefab_, GameSystem.center_anchor);
			tarot_select.Preparation(null);
			// ちょっと見えてしまうので対策
			tarot_select.Hide(BattleObjectBase.HideStates.Hide);
			tarot_select.SetPanelDepth(23);
			tarot_select.grimoire = this;

			yield return StartCoroutine(effect_manager.OpenLoadGrimoire());
			// do-while waits at least one frame, then until the book effect stops loading.
			do { yield return null; } while (effect_manager.is_loading);

			yield return StartCoroutine(tarot_select.getTarotMember());
			// Keeps waiting for as long as error_code is non-zero.
			do { yield return null; } while(tarot_select.error_code != 0);

			// 強制的にデッキセレクトを表示させる
			yield return GameSystem.instance.StartCoroutine(tarot_select.LoadDeckSelect(false));
			do { yield return null; } while(tarot_select.error_code != 0);

			yield return StartCoroutine(LoadTarotArcanaTexture());

			// The tarot selection reports end, back and major-avoid to the same handlers the first
			// selection had.
			tarot_select.push_select_end = use_arcana_select.push_select_end;
			tarot_select.push_select_back = use_arcana_select.push_select_back;
			tarot_select.push_major_avoid = use_arcana_select.push_major_avoid;

			// 見えるように
			tarot_select.Hide(BattleObjectBase.HideStates.Display);
			tarot_select.visibleBack(false);		// 戻るを消す
			GameSystem.fade_controller.FadeIn( 1000, 0f, 0.3f, new Color(0, 0, 0, 0 ) );
			yield return new WaitForSeconds(0.3f);		// FadeIn処理は色を入るだけなのでTime分待つ
			GameSystem.button_controller.BackLayer();
		}

		/// <summary>
		/// タロットのときのアルカナのテクスチャを読み込む
		/// </summary>
		/// <returns>The tarot arcana texture.</returns>
		IEnumerator LoadTarotArcanaTexture()
		{
			// Loads only for a tarot battle or tarot selection, and only if the selection has a
			// TarotBattleProduction component; otherwise it finishes without waiting.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle() || AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect())
			{
				TarotBattleProduction tarot = tarot_select.GetComponent<TarotBattleProduction>();
				if (tarot != null)
				{
					yield return StartCoroutine(tarot.LoadArcanaTexture());
				}
			}
		}
	}
}
