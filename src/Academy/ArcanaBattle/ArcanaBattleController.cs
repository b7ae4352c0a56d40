/*
 * Sets up and drives the arcana battle scene. Initialize registers this controller with the static
 * SkillManager and ArcanaProperty, loads the Lua rule script into env, creates the simulator,
 * prepares each assigned battle object, and registers the party cards and then the enemy in the
 * shared ArcanaBattleContainer. Playback runs in layers: AutoBattle plays each turn through
 * ArcanaAction, which hands every hit to PlayAction, and then EndArcanaAction handles the end of
 * the turn. battle_finish stops the loop once the enemy or the whole party reaches zero displayed
 * HP. Every battle id indexes AppGameData.temporary.arcana_battle_container.arcana_objects, and
 * most of the state shared between methods lives in that container.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Academy.Arcana;
using Academy.GameData;
using Academy.Skill;
using Academy.UI;
using CRI;
using UnityStandardAssets.ImageEffects;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// アルカナ攻防戦のシーンコントローラ
	/// Holds the scene's objects, the simulator and the rule script, and plays the simulated turns
	/// on the arcana objects. The ArcanaBattle_State_* classes run on it.
	/// </summary>
	public class ArcanaBattleController : Academy.Common.SceneControllerBase
	{
		//! 戦闘ルールのスクリプト
		private const string battle_lua_path_ = "Battle/battle_simulate.lua";
		//! 一撃ごとの待ち
		private const float action_wait_ = 0.4f;

		#region シーンのオブジェクト
		/// <summary>
		/// References set in the Unity inspector. The accessors below expose them read-only.
		/// Initialize null-checks only the ones it prepares.
		/// </summary>
		[SerializeField] private PlayerCommand					player_command_;
		[SerializeField] private BattleParty					player_party_;
		[SerializeField] private EnemyArcanaObject				enemy_arcana_;
		[SerializeField] private ProductionObject				production_meter_;
		[SerializeField] private ProductionObject				production_battleStart_;
		[SerializeField] private BattleMeter					meter_;
		[SerializeField] private ButtonTemplate					screen_button_;
		[SerializeField] private BattleResultObject				result_;
		[SerializeField] private MoviePlayer					movie_player_back_;
		[SerializeField] private MoviePlayer					movie_player_effect_;
		[SerializeField] private EnemyInfomation				enemy_info_;
		[SerializeField] private SelectCharaPopup				chara_popup_;
		[SerializeField] private ArcanaBattleSkillEffect		effect_manager_;
		[SerializeField] private BattleArcanaSelect				arcana_select_;
		[SerializeField] private BattleArcanaSelect				tarot_select_;
		[SerializeField] private BattleSelectObject				battle_select_;
		[SerializeField] private BattleInfomation				battle_info_;
		[SerializeField] private BattleMajorResult				major_result_;
		[SerializeField] private BattleFriendMajorResult		friendmajor_result_;
		[SerializeField] private JackmanBattleResult			jackmanbattle_result_;
		[SerializeField] private MajorInfomation				major_info_;
		[SerializeField] private BattleProphecyObject			battle_Prophecy_;
		[SerializeField] private BattleContinue					battle_continue_;
		[SerializeField] private BattleReserveList				reserve_list_;
		[SerializeField] private BattleCutin					battle_cutin_;
		[SerializeField] private ArcanaBattleNonMovieBG			nonmovie_bg_;
		[SerializeField] private BattleSkillManager				skill_manager_;
		[SerializeField] private MonoTone						mono_tone_;
		[SerializeField] private BattleSupportObject			battle_support_;
		[SerializeField] private EventBattleSpotLight			spot_light_;
		[SerializeField] private Academy.Arcana.MutateEffect	mutate_effect_;
		[SerializeField] private DamagePopManager				damage_pop_;
		[SerializeField] private Blur							blur_;
		[SerializeField] private Vortex							vortex_;
		[SerializeField] private Transform						last_shot_mask_;		// ラストショットの暗幕
		[SerializeField] private Transform						last_shot_mask_ui_;	// ラストショットのUI暗幕
		[SerializeField] private GameObject						win_effect_prefab_;	// 勝利の指先
		[SerializeField] private GameObject						lose_effect_prefab_;	// 敗北
		[SerializeField] private GameObject						rinsen_effect_;		// 輪舞
		[SerializeField] private GameObject						boss_appeard_effect_prefab_;	// ボス出現
		[SerializeField] private UILabel						round_label_;			// ラウンド数
		[SerializeField] private UILabel						major_countdown_label_;	// 大アルカナの残り時間
		[SerializeField] private Material						material_start_;		// 開始の文字
		[SerializeField] private Material						material_end_;			// 終了の文字
		#endregion

		/// <summary>
		/// Assign this through the simulater property so the new simulator gets this controller as
		/// its Controller_.
		/// </summary>
		private BattleSimulate			simulater_;
		private Texture2D				texture_start_;
		private Texture2D				texture_end_;
		/// <summary>
		/// Kept index-aligned with arcana_objects. CheckSkillPoint fills it and RestoreSkillPoint
		/// reads it.
		/// </summary>
		private List<int>				skill_point_backup_ = new List<int>();
		/// <summary>
		/// Holds the seconds that remained when major_countdown_init ran, not an absolute end time.
		/// </summary>
		private long					major_countdown_end_time_;
		/// <summary>
		/// Time.realtimeSinceStartup at init. Elapsed time is measured from this value.
		/// </summary>
		private float					major_countdown_base_time_;
		/// <summary>
		/// Null when no countdown is running. major_countdown_start checks this so it cannot start
		/// a second loop.
		/// </summary>
		private Coroutine				major_countdown_;

		#region アクセサ
		public PlayerCommand			player_command			{ get { return player_command_; } }
		public BattleParty				player_party			{ get { return player_party_; } }
		public EnemyArcanaObject		enemy_arcana			{ get { return enemy_arcana_; } }
		public ProductionObject			production_meter		{ get { return production_meter_; } }
		public ProductionObject			production_battleStart	{ get { return production_battleStart_; } }
		public BattleMeter				meter					{ get { return meter_; } }
		public ButtonTemplate			screen_button			{ get { return screen_button_; } }
		public BattleResultObject		result					{ get { return result_; } }
		public MoviePlayer				movie_player_back		{ get { return movie_player_back_; } }
		public MoviePlayer				movie_player_effect		{ get { return movie_player_effect_; } }
		public EnemyInfomation			enemy_info				{ get { return enemy_info_; } }
		public SelectCharaPopup			chara_popup				{ get { return chara_popup_; } }
		public ArcanaBattleSkillEffect	effect_manager			{ get { return effect_manager_; } }
		public BattleArcanaSelect		arcana_select			{ get { return arcana_select_; } }
		public BattleArcanaSelect		tarot_select			{ get { return tarot_select_; } }
		public BattleSelectObject		battle_select			{ get { return battle_select_; } }
		public BattleInfomation			battle_info				{ get { return battle_info_; } }
		public BattleMajorResult		major_result			{ get { return major_result_; } }
		public BattleFriendMajorResult	friendmajor_result		{ get { return friendmajor_result_; } }
		public JackmanBattleResult		jackmanbattle_result	{ get { return jackmanbattle_result_; } }
		public MajorInfomation			major_info				{ get { return major_info_; } }
		public BattleProphecyObject		battle_Prophecy			{ get { return battle_Prophecy_; } }
		public BattleContinue			battle_continue			{ get { return battle_continue_; } }
		public BattleReserveList		reserve_list			{ get { return reserve_list_; } }
		public BattleCutin				battle_cutin			{ get { return battle_cutin_; } }
		public ArcanaBattleNonMovieBG	nonmovie_bg				{ get { return nonmovie_bg_; } }
		public BattleSkillManager		skill_manager			{ get { return skill_manager_; } }
		public MonoTone					mono_tone				{ get { return mono_tone_; } }
		public BattleSupportObject		battle_support			{ get { return battle_support_; } }
		public EventBattleSpotLight		spot_light				{ get { return spot_light_; } }
		public Academy.Arcana.MutateEffect	mutate_effect		{ get { return mutate_effect_; } }
		public DamagePopManager			damage_pop				{ get { return damage_pop_; } }
		public Blur						blur					{ get { return blur_; } }
		public Vortex					vortex					{ get { return vortex_; } }
		public Transform				LastShotMask			{ get { return last_shot_mask_; } }
		public Transform				LastShotMaskUI			{ get { return last_shot_mask_ui_; } }
		/// <summary>
		/// The single lose effect instance made by CreateLoseEff. DeleteLoseEff destroys it and
		/// clears this.
		/// </summary>
		public GameObject				lose_eff				{ get; private set; }

		/// <summary>
		/// シミュレータ. 差し替えたときもこのコントローラにつながる
		/// </summary>
		public BattleSimulate simulater
		{
			get { return simulater_; }
			set
			{
				simulater_ = value;
				// A null value is stored as is, with nothing to link.
				if (simulater_ != null)
				{
					simulater_.Controller_ = this;
				}
			}
		}

		//! 戦闘ルールのスクリプト環境
		public BattleLuaEnv				env						{ get; private set; }
		//! ループSE
		public CriAtomExPlayback		loop_se					{ get; private set; }
		//! プレイヤーのスキル
		public List<int>				pcskills				{ get; set; }

		/// <summary>
		/// ArcanaAction and EndArcanaAction set this. Continue, QUEST_restart, ArcanaAction and
		/// ProphecyAction clear it.
		/// </summary>
		public bool						battle_finish			{ get; private set; }
		/// <summary>
		/// True only while the AutoBattle loop is running.
		/// </summary>
		public bool						auto_battle				{ get; private set; }
		public bool						isSkillBalloonView		{ get; set; }
		public bool						major_barrier_message_wait	{ get; set; }
		public bool						is_lastshot				{ get; set; }
		public float					lastshot_waittime		{ get; set; }
		public float					lastshot_scaletime		{ get; set; }
		public float					api_timeout_time		{ get; set; }
		#endregion

		/// <summary>
		/// Sets defaults for the properties that have no backing field: last shot wait 1.25, last
		/// shot scale 0.2 and API timeout 30.
		/// </summary>
		public ArcanaBattleController()
		{
			pcskills = new List<int>();
			isSkillBalloonView = true;
			lastshot_waittime = 1.25f;
			lastshot_scaletime = 0.2f;
			api_timeout_time = 30f;
		}

		#region シーン
		/// <summary>
		/// The order matters. The Lua script must be loaded before ArcanaProperty.Initialize runs,
		/// and before anything such as getShiningId calls into env.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// These are static links. Final clears SkillManager's link and calls
			// ArcanaProperty.Destroy.
			SkillManager.Controller_ = this;
			ArcanaProperty.Controller_ = this;

			// 戦闘ルールのスクリプト
			env = new BattleLuaEnv();
			// The script path is resolved under BindModule.installTargetPath.
			env.DoFile(Path.Combine(BindModule.installTargetPath, battle_lua_path_));
			ArcanaProperty.Initialize();

			// Goes through the property setter so the simulator's Controller_ points back here.
			simulater = new BattleSimulate();

			PoolCreate("ArcanaBattle", gameObject, false);

			// Each object gets this controller through Preparation. Unassigned entries are skipped
			// instead of throwing.
			foreach (BattleObjectBase obj in new BattleObjectBase[] {
				player_command_, player_party_, enemy_arcana_, production_meter_, production_battleStart_, meter_,
				result_, enemy_info_, chara_popup_, effect_manager_, arcana_select_, tarot_select_, battle_select_,
				battle_info_, major_result_, friendmajor_result_, jackmanbattle_result_, major_info_, battle_Prophecy_,
				battle_continue_, reserve_list_, battle_cutin_, skill_manager_, battle_support_, damage_pop_ })
			{
				if (obj != null)
				{
					obj.Preparation(this);
				}
			}
			if (damage_pop_ != null)
			{
				// damage_pop_ gets the controller a second time here, in addition to the
				// Preparation call above.
				damage_pop_.SetControllerInstance(this);
			}

			// アルカナの並び: 味方 0～3、敵 4
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			if (enemy_arcana_ != null)
			{
				enemy_arcana_.SetArcana(ABC.battle_enemy, true);
			}
			// Registration runs only when both the party and the enemy exist. Cards go in
			// card_list order, then the enemy.
			if (player_party_ != null && enemy_arcana_ != null)
			{
				foreach (ArcanaCardObject card in player_party_.card_list)
				{
					ABC.SetArcanaObject(card);
				}
				ABC.SetArcanaObject(enemy_arcana_);
			}
		}

		/// <summary>
		/// Undoes the static registrations made in Initialize.
		/// </summary>
		public override void Final()
		{
			base.Final();
			ArcanaProperty.Destroy();
			SkillManager.Controller_ = null;
		}

		/// <summary>
		/// Frees the textures made at runtime. The start texture is freed through
		/// UnLoadStartAtlasTexture and the end texture inline. env and simulater_ are cleared
		/// directly, without going through the setter.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			UnLoadStartAtlasTexture();
			if (texture_end_ != null)
			{
				UnityEngine.Object.Destroy(texture_end_);
				texture_end_ = null;
			}
			if (material_end_ != null)
			{
				material_end_.mainTexture = null;
			}
			env = null;
			simulater_ = null;
		}

		/// <summary>
		/// 戦闘で使うファイルの準備 (スキルエフェクトの読み込み先)
		/// </summary>
		public void InitFileDownLoad()
		{
			// Only disposes the effect manager's binder. Nothing is loaded here.
			if (effect_manager_ != null)
			{
				effect_manager_.DisposeBinder();
			}
		}
		#endregion

		#region テクスチャ
		public IEnumerator LoadStartAtlasTexture()
		{
			// The 1x1 texture is a placeholder. LoadImage replaces its size and pixels with the
			// decoded file.
			texture_start_ = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			string file_name = TextureList.GetFileName("BATTLE_START");
			// Waits for the binder to finish loading, then reads the bytes it stored under
			// file_name.
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
			texture_start_.LoadImage(GameSystem.binder.load_files[file_name]);
			// The cached bytes are dropped once they have been decoded into the texture.
			GameSystem.binder.RemoveFile(file_name);
			material_start_.mainTexture = texture_start_;
		}

		/// <summary>
		/// Both members are null-checked and cleared, so a second call does nothing.
		/// </summary>
		public void UnLoadStartAtlasTexture()
		{
			if (material_start_ != null)
			{
				material_start_.mainTexture = null;
			}
			if (texture_start_ != null)
			{
				UnityEngine.Object.Destroy(texture_start_);
				texture_start_ = null;
			}
		}

		/// <summary>
		/// Works like LoadStartAtlasTexture. texture_end_ is released only in OnDestroy.
		/// </summary>
		public IEnumerator LoadEndAtlasTexture()
		{
			texture_end_ = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			string file_name = TextureList.GetFileName("BATTLE_END");
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, file_name));
			texture_end_.LoadImage(GameSystem.binder.load_files[file_name]);
			GameSystem.binder.RemoveFile(file_name);
			material_end_.mainTexture = texture_end_;
		}

		/// <summary>
		/// タロットのときのアルカナのテクスチャを読み込む
		/// </summary>
		public IEnumerator LoadTarotArcanaTexture()
		{
			// Outside a tarot battle or tarot selection, this coroutine ends at once without
			// loading anything.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle() || AppGameData.temporary.arcana_battle_container.battle_environment.isTarotSelect())
			{
				TarotBattleProduction tarot = tarot_select_.GetComponent<TarotBattleProduction>();
				if (tarot != null)
				{
					yield return StartCoroutine(tarot.LoadArcanaTexture());
				}
			}
		}
		#endregion

		#region サウンド
		public void PlayBGM(string name, int fade_time)
		{
			// fade_time goes straight to the mixer. playBGM passes 1000.
			AtomAudioPlayer.GetBGMMixer().SetFadeInTime(fade_time);
			AtomAudioPlayer.PlayBGM(name, true);
		}

		/// <summary>
		/// 敵に合わせた戦闘のBGM
		/// </summary>
		public void playBGM()
		{
			int enemy_id = enemy_arcana_.arcana.id;
			// The listed ids are 615 to 618, 671 to 674, 676, 677 and 679, plus any id that
			// IsCanonBattle accepts. For example, id 675 gets BGM_BATTLE_ENEMY_VIEW unless
			// IsCanonBattle(675) is true.
			if ((enemy_id >= 615 && enemy_id <= 618) || enemy_id == 671 || enemy_id == 672 || enemy_id == 673 || enemy_id == 674
				|| enemy_id == 676 || enemy_id == 677 || enemy_id == 679 || GameSystem.arcana_manager.IsCanonBattle(enemy_id))
			{
				PlayBGM("BGM_BATTLE_TANPORA_VIEW", 1000);
			}
			else
			{
				PlayBGM("BGM_BATTLE_ENEMY_VIEW", 1000);
			}
		}

		public void StopBGM(int fade_time = 0)
		{
			// The mixer's cueName is reset to empty after it stops.
			AtomAudioMixer mixer = AtomAudioPlayer.GetBGMMixer();
			mixer.SetFadeOutTime(fade_time);
			mixer.Stop();
			mixer.cueName = string.Empty;
		}

		public void SetVolumeBGM(float volume)
		{
			AtomAudioPlayer.GetBGMMixer().SetVolume(volume);
		}
		#endregion

		#region 演出
		public GameObject CreateWinEff()
		{
			// The instance is parented to the enemy with zero offset and unit scale. The caller
			// owns the returned object, since it is not tracked here.
			GameObject eff = Instantiate(win_effect_prefab_);
			eff.transform.parent = enemy_arcana_.transform;
			eff.transform.localPosition = Vector3.zero;
			eff.transform.localScale = Vector3.one;
			AtomAudioPlayer.Play("BATTLE_WIN", false);
			return eff;
		}

		public void CreateLoseEff()
		{
			// Destroys any earlier lose effect first, so at most one exists. The looping sound's
			// playback is stored in loop_se.
			DeleteLoseEff();
			lose_eff = Instantiate(lose_effect_prefab_);
			lose_eff.transform.parent = GameSystem.center_anchor;
			lose_eff.transform.localPosition = Vector3.zero;
			lose_eff.transform.localScale = Vector3.one;
			loop_se = AtomAudioPlayer.Play("BATTLE_LOSE", true);
		}

		public void DeleteLoseEff()
		{
			if (lose_eff != null)
			{
				Destroy(lose_eff);
				lose_eff = null;
			}
		}

		public void CreateRinsenEff()
		{
			rinsen_effect_.SetActive(true);
			// Setting parent to null moves the effect to the scene root before it is reset.
			rinsen_effect_.transform.parent = null;
			rinsen_effect_.transform.localPosition = Vector3.zero;
			rinsen_effect_.transform.localScale = Vector3.one;
			// Invoke finds the method by its string name, so renaming invisible_RinsenEff stops
			// the hide without any compile error.
			Invoke("invisible_RinsenEff", 1.3f);
			AtomAudioPlayer.Play("BATTLE_RINSEN_EFFECT", false);
		}

		/// <summary>
		/// Called by name through Invoke in CreateRinsenEff.
		/// </summary>
		void invisible_RinsenEff()
		{
			rinsen_effect_.SetActive(false);
		}

		/// <summary>
		/// 中ボスの出現演出. 演出が終わるまで待つ
		/// </summary>
		public IEnumerator CreateMinorBossAppeardEff()
		{
			GameObject eff = Instantiate(boss_appeard_effect_prefab_);
			eff.transform.parent = GameSystem.center_anchor;
			eff.transform.localPosition = Vector3.zero;
			eff.transform.localScale = Vector3.one;
			AtomAudioPlayer.Play("BATTLE_BOSS_APPEARD", false);
			Animator anim = eff.GetComponentInChildren<Animator>();
			// The first wait lets the Animator enter its state. The loop then polls layer 0 until
			// normalizedTime reaches 1. With no Animator, the effect is destroyed after 0.1 s.
			yield return new WaitForSeconds(0.1f);
			while (anim != null && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
			{
				yield return null;
			}
			Destroy(eff);
		}

		/// <summary>
		/// 金・銀に光る敵の種類 (0: 金 1: 銀 -1: なし)
		/// </summary>
		public int getShiningId(int arcana_id)
		{
			// Calls the Lua function GetShiningId and converts its first return value. This needs
			// env to be loaded by Initialize.
			object[] ret = env.GetFunction("GetShiningId").Call(arcana_id);
			return Convert.ToInt32(ret[0]);
		}

		public bool is_shining(int arcana_id)
		{
			// -1 gives false, and 0 or 1 gives true.
			return getShiningId(arcana_id) >= 0;
		}

		/// <summary>
		/// 属性日の演出を更新
		/// </summary>
		public void WeekEffectUpdate()
		{
			// The party effect is always turned on. The enemy's effect depends on the day check
			// for its arcana.
			player_party_.ActiveBattlePartyWeekEffect(true);
			enemy_arcana_.ActiveWeekEffect(AppGameData.IsWeekEffectActiveDay(enemy_arcana_.arcana));
		}

		/// <summary>
		/// ストーリーで捕獲確認をしない戦闘は捕獲の結果を飛ばす
		/// </summary>
		public bool IsSkipResultCapture()
		{
			var environment = AppGameData.temporary.arcana_battle_container.battle_environment;
			// True only for a Story battle whose capture is disabled.
			return environment.battle_type == (int)BattleType.Story && !environment.enabledCapture;
		}

		/// <summary>
		/// 大アルカナの戦闘が終わっているエラーか
		/// </summary>
		public bool isBattleEndErrorCode(int error_code)
		{
			return error_code == API.ErrorCodeList.code30022;
		}

		/// <summary>
		/// ロールバックのスキルを含むか. id が -1 なら誰の行動でも
		/// </summary>
		public bool isRewindSkill(BattleTurnStack stack, int id)
		{
			// A null stack counts as having no rewind.
			if (stack == null)
			{
				return false;
			}
			foreach (BattleTurnActionStack action_stack in stack.action_stack)
			{
				// With id 2, only action stacks whose id is 2 are checked. With -1, every stack is
				// checked.
				if (id != -1 && action_stack.id != id)
				{
					continue;
				}
				foreach (BattleSkillStack skill in action_stack.skills)
				{
					// Returns on the first action whose skill data type is Rewind.
					if (skill.actions.Exists(a => SkillManager.GetSkillData(a.skill_id).type == (int)SkillType.Rewind))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// タロットを引く
		/// </summary>
		public void TarotSelect()
		{
			// The flag is set right away, before the coroutine's first frame.
			AppGameData.temporary.arcana_battle_container.battle_environment.tarot_select = true;
			StartCoroutine(TarotSelect_());
		}

		private IEnumerator TarotSelect_()
		{
			// Paired with BackLayer at the end, after the fade back in.
			GameSystem.button_controller.NextLayer();
			GameSystem.fade_controller.FadeOut(500, 1f, 0.3f, new Color(0, 0, 0, 0));
			yield return new WaitForSeconds(0.3f);

			arcana_select_.Hide(BattleObjectBase.HideStates.Hide);
			tarot_select_.Hide(BattleObjectBase.HideStates.Hide);

			// This waits first for the getTarotMember coroutine to finish.
			yield return StartCoroutine(tarot_select_.getTarotMember());
			// Then, after at least one frame, it waits until error_code is 0. If it stays nonzero,
			// this coroutine does not continue.
			do { yield return null; } while (tarot_select_.error_code != 0);

			yield return StartCoroutine(tarot_select_.LoadDeckSelect(false));
			do { yield return null; } while (tarot_select_.error_code != 0);

			yield return StartCoroutine(LoadTarotArcanaTexture());

			// Tarot selection reuses the arcana selection's end, back and avoid handlers.
			tarot_select_.push_select_end = arcana_select_.push_select_end;
			tarot_select_.push_select_back = arcana_select_.push_select_back;
			tarot_select_.push_major_avoid = arcana_select_.push_major_avoid;

			tarot_select_.Hide(BattleObjectBase.HideStates.Display);
			GameSystem.fade_controller.FadeIn(1000, 0f, 0.3f, new Color(0, 0, 0, 0));
			yield return new WaitForSeconds(0.3f);
			GameSystem.button_controller.BackLayer();
		}

		/// <summary>
		/// クエストの背景を次の戦闘へ流す
		/// </summary>
		public void quest_bgMove(Action on_end)
		{
			// quest_bgLoop uses the same call with 0.0f and no callback.
			nonmovie_bg_.quest_bgMove(AppGameData.temporary.arcana_battle_container.battle_enemy, 1.0f, on_end);
		}

		/// <summary>
		/// クエストの背景を表示したままにする
		/// </summary>
		public void quest_bgLoop()
		{
			nonmovie_bg_.SetActive(true);
			// A background that is already shown is kept. A move starts only when there is no
			// current texture.
			if (nonmovie_bg_.IsCurrentTextureNull())
			{
				nonmovie_bg_.quest_bgMove(AppGameData.temporary.arcana_battle_container.battle_enemy, 0.0f, null);
			}
		}

		/// <summary>
		/// クエストの次の戦闘へ (敵だけ入れ替えて最初から)
		/// </summary>
		public IEnumerator QUEST_restart()
		{
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			// Resets the win flag, the round and the round counter to 1, and clears the stored
			// turns, so the next enemy starts from round 1.
			ABC.battle_environment.is_win = false;
			ABC.battle_environment.battle_round = 1;
			ABC.battle_environment.battle_round_counter_ = 1;
			ABC.battle_stack.Clear();
			battle_finish = false;
			// A new simulator is linked to this controller through the setter.
			simulater = new BattleSimulate();
			yield return StartCoroutine(reserve_list_.ReserveBattleApi(() => { }));
			// Waits until the reservation reports error_code 0 before restarting the enemy info.
			while (reserve_list_.error_code != 0)
			{
				yield return null;
			}
			enemy_info_.Restart();
		}
		#endregion

		#region ラウンド表示
		public void RoundLabelSet(int round)
		{
			round_label_.text = round.ToString();
			round_label_.gameObject.SetActive(true);
		}

		public void RoundLabelUpdate(bool active)
		{
			// Reads the round from the container, which EndArcanaAction advances.
			round_label_.text = AppGameData.temporary.arcana_battle_container.battle_environment.battle_round.ToString();
			round_label_.gameObject.SetActive(active);
		}
		#endregion

		#region 大アルカナの残り時間
		/// <summary>
		/// サーバー時刻と終了時刻 (UNIX時間) で残り時間を決める
		/// </summary>
		public void major_countdown_init(long current_time, long end_time)
		{
			// For example, a current time of 1000 and an end time of 4600 leave 3600 seconds.
			major_countdown_end_time_ = end_time - current_time;
			major_countdown_base_time_ = Time.realtimeSinceStartup;
			UpdateMajorCountdown();
		}

		public void major_countdown_start()
		{
			major_countdown_label_.gameObject.SetActive(true);
			if (major_countdown_ == null)
			{
				// Calling start again while a countdown is running only re-shows the label.
				major_countdown_ = StartCoroutine(MajorCountdown());
			}
		}

		public void major_countdown_end()
		{
			if (major_countdown_ != null)
			{
				StopCoroutine(major_countdown_);
				major_countdown_ = null;
			}
			major_countdown_label_.gameObject.SetActive(false);
		}

		public void major_countdown_pos(Vector3 position)
		{
			major_countdown_label_.transform.localPosition = position;
		}

		private IEnumerator MajorCountdown()
		{
			while (true)
			{
				UpdateMajorCountdown();
				// The label refreshes once a second. The remaining time itself is computed from
				// real time in UpdateMajorCountdown.
				yield return new WaitForSeconds(1.0f);
			}
		}

		private void UpdateMajorCountdown()
		{
			// Subtracts the whole seconds elapsed since init and clamps at 0. For example, 3725
			// seconds shows 01:02:05. Hours are not wrapped, so 90000 shows 25:00:00.
			long rest = major_countdown_end_time_ - (long)(Time.realtimeSinceStartup - major_countdown_base_time_);
			if (rest < 0)
			{
				rest = 0;
			}
			major_countdown_label_.text = string.Format("{0:00}:{1:00}:{2:00}", rest / 3600, rest / 60 % 60, rest % 60);
		}
		#endregion

		#region パラメータ
		/// <summary>
		/// 予言の前にSPを控えておく
		/// </summary>
		public void CheckSkillPoint()
		{
			// One entry per arcana_objects entry, in the same order.
			skill_point_backup_.Clear();
			foreach (ArcanaObject arcana in AppGameData.temporary.arcana_battle_container.arcana_objects)
			{
				skill_point_backup_.Add(arcana.parameter.GetTempSkillPoint());
			}
		}

		/// <summary>
		/// 控えておいたSPに戻す
		/// </summary>
		public void RestoreSkillPoint()
		{
			List<ArcanaObject> objects = AppGameData.temporary.arcana_battle_container.arcana_objects;
			// Stops at the shorter of the two lists, so a list that changed length is restored
			// only partly.
			for (int i = 0; i < objects.Count && i < skill_point_backup_.Count; i++)
			{
				objects[i].parameter.SetTempSkillPoint(skill_point_backup_[i]);
				objects[i].RefreshDisplay(false);
			}
		}

		/// <summary>
		/// コンティニュー: 味方を全回復させる
		/// </summary>
		public void Continue()
		{
			battle_finish = false;
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			// Card index i is also used as the arcana_params index. Slots with no arcana are
			// skipped.
			for (int i = 0; i < player_party_.card_list.Count; i++)
			{
				ArcanaCardObject card = player_party_.card_list[i];
				if (card.arcana == null)
				{
					continue;
				}
				card.Continue();
				if (i < ABC.arcana_params.Count && ABC.arcana_params[i] != null)
				{
					ABC.arcana_params[i].Continue();
				}
			}
		}

		/// <summary>
		/// ラウンドの終わりの状態異常を表示に反映
		/// </summary>
		public void RoundUpdateReceiveSkills(BattleTurnStack turn_data)
		{
			if (turn_data == null || turn_data.param_stack == null)
			{
				return;
			}
			List<ArcanaObject> objects = AppGameData.temporary.arcana_battle_container.arcana_objects;
			foreach (ArcanaObject.Parameter param in turn_data.param_stack)
			{
				// Entries with no object at their battle_id are ignored.
				if (param == null || param.battle_id < 0 || objects.Count <= param.battle_id)
				{
					continue;
				}
				// The deep copy keeps the object's list separate from the turn data. The display
				// is then synced from the turn data's list.
				objects[param.battle_id].parameter.receive_skills = BattleSimulate.CopyUtility.DeepCopy(param.receive_skills);
				objects[param.battle_id].SyncReceiveSkills(param.receive_skills);
				objects[param.battle_id].ChangeDisplayStatus(true);
			}
		}

		/// <summary>
		/// ラウンドの終わりのHP・SPを表示と戦闘に反映
		/// </summary>
		public void RoundUpdateParameter(BattleTurnStack turn_data)
		{
			if (turn_data == null || turn_data.param_stack == null)
			{
				return;
			}
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			foreach (ArcanaObject.Parameter param in turn_data.param_stack)
			{
				if (param == null || param.battle_id < 0 || ABC.arcana_objects.Count <= param.battle_id)
				{
					continue;
				}
				ArcanaObject arcana = ABC.arcana_objects[param.battle_id];
				// HP and SP are written both to the displayed object and to the matching
				// arcana_params entry, when that entry exists.
				arcana.parameter.current_hp = param.current_hp;
				arcana.parameter.SetCurrentSkillPoint(param.GetCurrentSkillPoint());
				arcana.SyncHP();
				arcana.SyncSkill();
				arcana.UpdateParameter();
				if (param.battle_id < ABC.arcana_params.Count && ABC.arcana_params[param.battle_id] != null)
				{
					ABC.arcana_params[param.battle_id].current_hp = param.current_hp;
					ABC.arcana_params[param.battle_id].SetCurrentSkillPoint(param.GetCurrentSkillPoint());
				}
			}
		}

		/// <summary>
		/// アイテムスキルの残り数をサーバーの値にする
		/// </summary>
		public void updatePlayerSkillQuantity(List<API.SkillItem> skill_items)
		{
			if (skill_items == null)
			{
				return;
			}
			foreach (API.SkillItem data in skill_items)
			{
				// Matches by itemId and takes the first match. Server items with no local match
				// are ignored.
				ArcanaBattleContainer.SkillItem item = AppGameData.temporary.arcana_battle_container.skillItem.FirstOrDefault(s => s.itemId == data.itemId);
				if (item != null)
				{
					item.quantity = data.quantity;
				}
			}
		}
		#endregion

		#region 行動の再生
		/// <summary>
		/// 行動スタックを再生する. 敵か味方全員が倒れたら battle_finish を立てて止める
		/// </summary>
		public IEnumerator ArcanaAction(List<BattleTurnActionStack> action_stack, BattleTurnStack turn_data = null)
		{
			battle_finish = false;
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;

			foreach (BattleTurnActionStack stack in action_stack)
			{
				// An id outside arcana_objects, such as 5 when there are five objects, leaves
				// actor null. Its hits still play, but with no attack animation and no UseSkill.
				ArcanaObject actor = (0 <= stack.id && stack.id < ABC.arcana_objects.Count) ? ABC.arcana_objects[stack.id] : null;
				// An actor already at zero displayed HP is skipped entirely, including the status
				// sync and the finish check.
				if (actor != null && actor.parameter.GetTempHp() <= 0)
				{
					continue;
				}

				foreach (BattleSkillStack skill in stack.skills)
				{
					if (skill.use_special_skill && actor != null)
					{
						actor.UseSkill();
					}
					foreach (BattleActionStack action in skill.actions)
					{
						// Hits play one after another, and each one waits for the last.
						yield return StartCoroutine(PlayAction(actor, action));
					}
				}

				// 行動後の状態異常の表示
				for (int i = 0; i < stack.t_receive_skills.Count && i < ABC.arcana_objects.Count; i++)
				{
					// Statuses are applied by index, up to the shorter of the two lists.
					ABC.arcana_objects[i].SyncReceiveSkills(stack.t_receive_skills[i]);
					ABC.arcana_objects[i].ChangeDisplayStatus(true);
				}

				// Checked after each actor's full action, not after each hit. When turn_data is
				// null, RoundUpdateParameter returns at once.
				if (IsBattleFinish())
				{
					battle_finish = true;
					RoundUpdateParameter(turn_data);
					break;
				}
			}
		}

		/// <summary>
		/// 一撃を再生する
		/// </summary>
		private IEnumerator PlayAction(ArcanaObject actor, BattleActionStack action)
		{
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			// The container's current skill data, id and number are set before any pop is created
			// for this hit.
			ABC.play_skillData = SkillManager.GetSkillData(action.skill_id);
			ABC.play_skillId = action.skill_id;
			ABC.play_skillNum = action.skill_num;

			if (actor != null)
			{
				actor.AttackAnimation();
			}
			// Together with the wait at the end, each hit takes at least 0.8 s.
			yield return new WaitForSeconds(action_wait_);

			foreach (BattleReactionStack reaction in action.reactions)
			{
				if (reaction.id < 0 || ABC.arcana_objects.Count <= reaction.id)
				{
					continue;
				}
				ArcanaObject target = ABC.arcana_objects[reaction.id];
				// An avoided hit shows a zero pop and changes no SP.
				if (reaction.avoid)
				{
					target.AvoidAnimation();
					damage_pop_.CreatePop(reaction.id, 0, false, true);
				}
				else
				{
					damage_pop_.CreatePop(reaction.id, reaction.fix_damage, reaction.buff_only_hit, reaction.is_miss > 0, reaction.is_critical, reaction.guard_atatus, reaction.barrier_damage);
					// SP changes only when the reaction carries a nonzero amount.
					if (reaction.add_skill_point != 0)
					{
						target.ChageSyncSkill(reaction.add_skill_point);
					}
				}
				target.UpdateParameter();
			}
			yield return new WaitForSeconds(action_wait_);
		}

		/// <summary>
		/// ラウンドの終わり: 毒のダメージとSPの変化を再生する
		/// </summary>
		public IEnumerator EndArcanaAction(List<BattleEndStack> end_stack, BattleTurnStack turn_data, bool is_preemptive)
		{
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			bool poisoned = false;
			foreach (BattleEndStack end in end_stack)
			{
				if (end.id < 0 || ABC.arcana_objects.Count <= end.id)
				{
					continue;
				}
				ArcanaObject arcana = ABC.arcana_objects[end.id];
				if (end.poison_damage > 0)
				{
					SkillData poison = new SkillData();
					// poison_type 2 selects EvilPoison. Any other value selects Poison.
					poison.type = end.poison_type == 2 ? (int)SkillType.EvilPoison : (int)SkillType.Poison;
					ABC.play_skillData = poison;
					damage_pop_.CreatePop(end.id, end.poison_damage);
					poisoned = true;
				}
				if (end.end_skill_point != 0)
				{
					arcana.EndSyncSkill(end.end_skill_point);
				}
				arcana.UpdateParameter();
			}
			// There is a single wait for all poison pops of the round, not one per arcana.
			if (poisoned)
			{
				yield return new WaitForSeconds(action_wait_);
			}

			// Statuses are applied before HP and SP, both from turn_data.
			RoundUpdateReceiveSkills(turn_data);
			RoundUpdateParameter(turn_data);

			// A preemptive phase does not advance the round or its counter.
			if (!is_preemptive)
			{
				ABC.battle_environment.battle_round++;
				ABC.battle_environment.battle_round_counter_++;
				RoundLabelUpdate(true);
			}
			if (IsBattleFinish())
			{
				battle_finish = true;
			}
		}

		/// <summary>
		/// 予言: 一つの行動を先に見せる (表示だけで、戻すのは呼び出し側)
		/// </summary>
		public IEnumerator ProphecyAction(BattleTurnActionStack action_stack, bool is_nope)
		{
			if (action_stack == null)
			{
				yield break;
			}
			List<BattleTurnActionStack> stacks = new List<BattleTurnActionStack>();
			stacks.Add(action_stack);
			// Passes no turn_data, so a finish during the prophecy writes no round parameters.
			yield return StartCoroutine(ArcanaAction(stacks));
			// Reset so that a prophecy never ends the battle.
			battle_finish = false;
		}

		/// <summary>
		/// 残りのターンを自動で再生する
		/// </summary>
		public IEnumerator AutoBattle(List<BattleTurnStack> battle_stack)
		{
			auto_battle = true;
			foreach (BattleTurnStack turn_data in battle_stack)
			{
				// Each turn plays its actions first and then its end phase, and either one can
				// stop the loop.
				yield return StartCoroutine(ArcanaAction(turn_data.action_stack, turn_data));
				if (battle_finish)
				{
					break;
				}
				yield return StartCoroutine(EndArcanaAction(turn_data.end_stack, turn_data, false));
				if (battle_finish)
				{
					break;
				}
			}
			auto_battle = false;
		}

		/// <summary>
		/// 敵が倒れたか、味方が全員倒れたか (表示のHPで)
		/// </summary>
		private bool IsBattleFinish()
		{
			// Uses the displayed temp HP, not the simulator's values.
			if (enemy_arcana_.parameter.GetTempHp() <= 0)
			{
				return true;
			}
			// Slots with no arcana or no parameter are ignored. A party with no usable card counts
			// as defeated.
			return !player_party_.card_list.Exists(c => c.arcana != null && c.parameter != null && c.parameter.GetTempHp() > 0);
		}
		#endregion
	}
}
