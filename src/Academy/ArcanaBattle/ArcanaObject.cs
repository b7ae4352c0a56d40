/*
 * Drives one battle character's on-screen state. A serializable Parameter record holds HP,
 * skill-point and received-skill data, and the MonoBehaviour turns it into NGUI sliders, labels
 * and rotating buff/debuff icons. Battle logic writes the "current" values, SyncHP and SyncSkill
 * copy them into the "temp" values the gauges show, and AddDamage and ChageSyncSkill change temp
 * values directly and seed animations that UpdateParameter plays out frame by frame. Each Update
 * first runs ChangeDisplayStatus, which cycles icon lists rebuilt by SetDisplayStatus or
 * SetDisplayOnlyStatus, then OnUpdate. Many methods dereference parameter without a null check, so
 * SetParameterClone must run first; SetStatus dispatches to empty virtual hooks that subclasses
 * fill.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.Skill;
using Academy.Arcana;
using Academy.Effect;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// アルカナクラスです.
	/// </summary>
	[AddComponentMenu ("ArcanaBattle/ArcanaObject")]
	public class ArcanaObject : BattleObjectBase
	{
		/// <summary>
		/// Upper bound for the current and temp skill points; a gauge counts as full only at this
		/// value.
		/// </summary>
		protected const int max_skill_point = 100;
		/// <summary>
		/// Seconds each status icon stays up before ChangeDisplayStatus moves to the next one;
		/// PlayCritical also passes it as the critical effect's time.
		/// </summary>
		private const float status_update_time = 1.5f;

		/// <summary>
		/// Holds two HP/SP pairs. The current_* values are the battle result. The temp_* values are
		/// what the gauges show and what AddDamage and ChageSyncSkill change. The move_* and alpha
		/// values only drive gauge animation. Getters clamp again on read because restart and the
		/// Add* methods write fields directly.
		/// </summary>
		[System.Serializable]
		public class Parameter
		{
			/// <summary>
			/// Read by IsDie and copied into the temp and move HP by SyncHP; SetData, restart and
			/// Continue assign it without a clamp.
			/// </summary>
			public int		current_hp = 0;
			public int		skip_round = 0;

			/// <summary>
			/// Every read and write is clamped to 0..max_hp_, so max_hp_ must be set before this
			/// value or the write clamps to 0.
			/// </summary>
			public int      temp_hp_ = 0;
			public int      max_hp_ = 0;

			/// <summary>
			/// Current SP is clamped to 0..100; temp SP follows it after SyncSkill and moves on its
			/// own through ChageSyncSkill and EndSyncSkill.
			/// </summary>
			public int      current_skill_point_ = 0;
			public int      temp_skill_point_ = 0;

			public bool     use_skill = false;
			public bool     skill_max = false;

			public int battle_id = -1;

			/// <summary>
			/// move_hp_ is the HP level the damage bar starts from; alpha_hp_ is a fade counter
			/// limited to 0..5 that UpdateParameter counts down.
			/// </summary>
			protected float move_hp_ = 0f;
			protected float alpha_hp_ = 0;

			/// <summary>
			/// Clamped to 0..temp_skill_point_, so it can never run ahead of the temp SP.
			/// </summary>
			protected float move_skill_point_ = 0;
			/// <summary>
			/// receive_skills is the battle-side list. t_receive_skills is the one
			/// IsReceiveSkillType and SetDisplayStatus read, and it is filled by SyncReceiveSkills
			/// or restart.
			/// </summary>
			public List<SkillData> receive_skills = new List<SkillData>();

			public List<SkillData> t_receive_skills = new List<SkillData>();

			public Parameter ()
			{
			}

			/// <summary>
			/// Null data leaves every field unchanged; otherwise HP is full, SP is zero,
			/// receive_skills is empty and skip_round is 0. t_receive_skills is left as it was.
			/// </summary>
			public ArcanaObject.Parameter SetData (Academy.Arcana.ArcanaData arcana_data)
			{
				if (arcana_data != null) {
					// Max HP goes first because SetMoveHp and SetTempHp clamp to max_hp_; with max
					// still 0 they would store 0.
					SetMaxHp (arcana_data.hp);
					SetMoveHp (arcana_data.hp);
					SetTempHp (arcana_data.hp);

					current_hp = arcana_data.hp;

					// Current SP is zeroed before SetSkillPoint so the move SP, clamped to temp
					// SP, also lands at 0.
					SetCurrentSkillPoint (0);
					SetSkillPoint (0);

					use_skill = false;
					receive_skills.Clear ();
					skip_round = 0;
				}
				return this;
			}

			/// <summary>
			/// Clone this instance.
			/// </summary>
			public ArcanaObject.Parameter Clone ()
			{
				// MemberwiseClone gives the copy the same list objects, so both lists are replaced
				// before being filled.
				ArcanaObject.Parameter obj = (ArcanaObject.Parameter)this.MemberwiseClone ();

				obj.receive_skills = new List<SkillData> ();
				obj.t_receive_skills = new List<SkillData> ();

				// Each new list receives its own clone() result for every entry of receive_skills,
				// so the two lists of the copy do not hold the same entries.
				for (int i = 0; i < receive_skills.Count; i++) {
					obj.receive_skills.Add (receive_skills [i].clone ());
					obj.t_receive_skills.Add (receive_skills [i].clone ());
				}
				return obj;
			}

			/// <summary>
			/// タイムリープ用のアルカナの状態を保存する。
			/// </summary>
			/// <param name="hp">Hp.</param>
			/// <param name="add">Add.</param>
			/// <param name="sp">Sp.</param>
			/// <param name="t_skills">T skills.</param>
			/// <param name="skills">Skills.</param>
			public void restart (int hp, int add, int sp, List<SkillData> t_skills, List<SkillData> skills)
			{

				//	アルカナのHPとスキルを再設定する
				current_hp = temp_hp_ = hp + add;
				// もしHPが 0 なら、再設定しない
				if (hp == 0) {
					// Example: hp 30 with add 10 stores 40, but hp 0 with add 10 stores 0, so an
					// HP of 0 stays at 0 whatever is added. Neither value is clamped here;
					// GetTempHp clamps on read.
					current_hp = temp_hp_ = 0;
				}
				// Current and temp SP are set equal, so the gauge shows the restored value without
				// any pending animation.
				current_skill_point_ = temp_skill_point_ = sp;

				// The lists are replaced by DeepCopy results rather than filled, so the caller's
				// lists are not held here.
				t_receive_skills = BattleSimulate.CopyUtility.DeepCopy (t_skills);
				receive_skills = BattleSimulate.CopyUtility.DeepCopy (skills);
			}

			/// <summary>
			/// Continue this instance.
			/// </summary>
			public void Continue ()
			{
				// Restores current, temp and move HP to max and clears both skill lists. Skill
				// points and use_skill are left unchanged.
				current_hp = GetMaxHp ();
				SetTempHp (GetMaxHp ());
				SetMoveHp (GetMaxHp ());
				skip_round = 0;
				receive_skills.Clear ();
				t_receive_skills.Clear ();
			}

			/// <summary>
			/// Survival this instance.
			/// </summary>
			public void Survival ()
			{
				// Temp and move HP become 1 while current_hp keeps its value. With max_hp_ 0 the
				// clamp stores 0 instead.
				SetTempHp (1);
				SetMoveHp (1);
				skip_round = 0;
				receive_skills.Clear ();
				t_receive_skills.Clear ();
			}

			/// <summary>
			/// HPの現在値を獲得する.
			/// </summary>
			public int GetTempHp ()
			{
				// Clamped on read as well, since restart assigns temp_hp_ directly and may store
				// more than max.
				return Mathf.Clamp (temp_hp_, 0, max_hp_);
			}

			/// <summary>
			/// HPの現在値を設定する.
			/// </summary>
			public void SetTempHp (int value)
			{
				// Example: max 100, value -20 stores 0, value 130 stores 100.
				temp_hp_ = Mathf.Clamp (value, 0, max_hp_);
			}

			/// <summary>
			/// HPの最大値を獲得する.
			/// </summary>
			public int GetMaxHp ()
			{
				// Keeps the maximum non-negative; int.MaxValue as the upper bound makes the clamp
				// a floor at 0 only.
				return Mathf.Clamp (max_hp_, 0, int.MaxValue);
			}

			/// <summary>
			/// HPの最大値を設定する.
			/// </summary>
			public void SetMaxHp (int value)
			{
				max_hp_ = Mathf.Clamp (value, 0, int.MaxValue);
			}
			#region ゲージ制御用の

			/// <summary>
			/// 移動HPの値を獲得する.
			/// </summary>
			public float GetMoveHp ()
			{
				// The damage bar is drawn at this level, as a fraction of max HP, when AddDamage
				// runs.
				return Mathf.Clamp (move_hp_, 0, max_hp_);
			}

			/// <summary>
			/// 移動HPの値を設定する.
			/// </summary>
			public void SetMoveHp (float value)
			{
				move_hp_ = Mathf.Clamp (value, 0, max_hp_);
			}
			#endregion

			#region ゲージ制御用の

			/// <summary>
			/// アルファ値を獲得する.
			/// </summary>
			public float GetAlphaHp ()
			{
				// Limited to 0..5 so that a fade set to 5 holds the bar fully opaque for a while
				// before it fades; see UpdateParameter.
				return Mathf.Clamp (alpha_hp_, 0, 5);
			}

			/// <summary>
			/// アルファ値を設定する.
			/// </summary>
			public void SetAlphaHp (float value)
			{
				alpha_hp_ = Mathf.Clamp (value, 0, 5);
			}
			#endregion

			#region ゲージ制御用の

			/// <summary>
			/// 移動SPの値を獲得する.
			/// </summary>
			public float GetSkillPoint ()
			{
				// Bounded by the temp SP, not by 100, so lowering the temp SP also lowers what
				// this returns.
				return Mathf.Clamp (move_skill_point_, 0, temp_skill_point_);
			}

			/// <summary>
			/// 移動SPの値を設定する.
			/// </summary>
			public void SetSkillPoint (float value)
			{
				move_skill_point_ = Mathf.Clamp (value, 0, temp_skill_point_);
			}
			#endregion

			/// <summary>
			/// SPの現在値を獲得する.
			/// </summary>
			public int GetCurrentSkillPoint ()
			{
				// Example: a stored 120 reads as 100 and a stored -5 reads as 0.
				return Mathf.Clamp (current_skill_point_, 0, ArcanaObject.max_skill_point);
			}

			/// <summary>
			/// SPの現在値を設定する.
			/// </summary>
			public void SetCurrentSkillPoint (int value)
			{
				current_skill_point_ = Mathf.Clamp (value, 0, ArcanaObject.max_skill_point);
			}

			/// <summary>
			/// SPの現在値に加算する.
			/// </summary>
			public void AddCurrentSkillPoint (int value)
			{
				// The step is limited to ±100 before adding, then the sum is clamped to 0..100.
				// Example: 90 plus 30 gives 120, stored as 100; adding -150 is applied as -100.
				current_skill_point_ += Mathf.Clamp (value, -ArcanaObject.max_skill_point, ArcanaObject.max_skill_point);
				SetCurrentSkillPoint (current_skill_point_);
			}

			/// <summary>
			/// SPの現在値を獲得する.
			/// </summary>
			public int GetTempSkillPoint ()
			{
				return Mathf.Clamp (temp_skill_point_, 0, ArcanaObject.max_skill_point);
			}

			/// <summary>
			/// SPの現在値を設定する.
			/// </summary>
			public void SetTempSkillPoint (int value)
			{
				temp_skill_point_ = Mathf.Clamp (value, 0, ArcanaObject.max_skill_point);
			}

			/// <summary>
			/// SPの現在値に加算する.
			/// </summary>
			public void AddTempSkillPoint (int value)
			{
				// Same two-stage clamp as AddCurrentSkillPoint, applied to the temp SP that the
				// gauge shows.
				temp_skill_point_ += Mathf.Clamp (value, -ArcanaObject.max_skill_point, ArcanaObject.max_skill_point);
				SetTempSkillPoint (temp_skill_point_);
			}

			public bool IsDie ()
			{
				// Reads current_hp, while ArcanaObject.IsArcanaDie reads the temp HP, so the two
				// can disagree until SyncHP runs.
				return current_hp <= 0;
			}

			~Parameter ()
			{
			}
		}

		[System.Serializable]
		public class ParameterBarrier
		{
			/// <summary>
			/// Follows the same rules as Parameter but stores one HP/SP set and exposes it through
			/// clamping properties instead of Get/Set pairs.
			/// </summary>
			public const int max_skill_point = 100;
			public const int max_hp_alpha = 5;

			public int barrier_status = 0;

			private int current_hp_ = 0;

			private int temp_hp_ = 0;

			private int max_hp_ = 0;

			private float move_hp_ = 0f;

			private float alpha_hp_ = 0f;

			private int current_skill_point_ = 0;
			private int temp_skill_point_ = 0;

			private float move_skill_point_ = 0;

			public  bool use_skill = false;
			public bool skill_max = false;

			public List<SkillData> receive_skills = new List<SkillData> ();

			public int battle_id = -1;
			/// <summary>
			/// The assignments run in this order so that max_hp is set before the values clamped to
			/// it. Every value ends at 0.
			/// </summary>
			public ParameterBarrier ()
			{
				max_hp = 0;
				move_hp = 0;
				temp_hp = 0;
				current_hp = 0;
				current_skill_point = 0;
				move_skill_point = 0;
				use_skill = false;
				receive_skills.Clear ();
			}

			/// <summary>
			/// A null argument returns at once, leaving all fields at their defaults of 0, false
			/// and an empty list.
			/// </summary>
			public ParameterBarrier (Academy.Arcana.ArcanaData arcana_data)
			{
				if (null == arcana_data) {

					return;
				}

				// max_hp is assigned first. move_hp, temp_hp and current_hp then clamp to it and
				// keep the data's HP instead of 0.
				max_hp = arcana_data.hp;
				move_hp = arcana_data.hp;
				temp_hp = arcana_data.hp;
				current_hp = arcana_data.hp;

				current_skill_point = 0;
				move_skill_point = 0;

				use_skill = false;
				receive_skills.Clear ();
			}

			/// <summary>
			/// Clone this instance.
			/// </summary>
			public ArcanaObject.ParameterBarrier Clone ()
			{
				// receive_skills is rebuilt with a clone() per entry so the copy does not use the
				// original's list.
				ArcanaObject.ParameterBarrier obj = (ArcanaObject.ParameterBarrier)this.MemberwiseClone ();

				obj.receive_skills = new List<SkillData> ();

				for (int i = 0; i < receive_skills.Count; i++) {
					obj.receive_skills.Add (receive_skills [i].clone ());
				}
				return obj;
			}

			/// <summary>
			/// Continue this instance.
			/// </summary>
			public void Continue ()
			{
				// Restores only the three HP values; skill points, received skills and
				// barrier_status stay unchanged.
				current_hp = max_hp;
				temp_hp = max_hp;
				move_hp = max_hp;
			}

			public int current_hp {
				get {
					// Clamped on both read and write to 0..max_hp_; for example, with max 50
					// setting 80 stores 50.
					return Mathf.Clamp (current_hp_, 0, max_hp_);
				}
				set {
					current_hp_ = Mathf.Clamp (value, 0, max_hp_);
				}
			}

			public int temp_hp {
				get {
					return Mathf.Clamp (temp_hp_, 0, max_hp_);
				}
				set {
					temp_hp_ = Mathf.Clamp (value, 0, max_hp_);
				}
			}

			public int max_hp {
				get {
					return Mathf.Clamp (max_hp_, 0, int.MaxValue);
				}
				set {
					// Lowering max_hp leaves stored values above it in place, but the getters
					// clamp them to the new max on read.
					max_hp_ = Mathf.Clamp (value, 0, int.MaxValue);
				}
			}

			public float move_hp {
				get {
					// The clamp to max_hp_ keeps a float gauge level within the HP range.
					return Mathf.Clamp (move_hp_, 0, max_hp_);
				}
				set {
					move_hp_ = Mathf.Clamp (value, 0, max_hp_);
				}
			}

			public float alpha_hp {
				get {
					return Mathf.Clamp (alpha_hp_, 0, 5);
				}
				set {
					alpha_hp_ = Mathf.Clamp (value, 0, 5);
				}
			}

			public int current_skill_point {
				get {
					return Mathf.Clamp (current_skill_point_, 0, max_skill_point);
				}
				set {
					current_skill_point_ = Mathf.Clamp (value, 0, max_skill_point);
				}
			}


			public int temp_skill_point {
				get {
					return Mathf.Clamp (temp_skill_point_, 0, max_skill_point);
				}
				set {
					temp_skill_point_ = Mathf.Clamp (value, 0, max_skill_point);
				}
			}

			public float move_skill_point {
				get {
					// Bounded by the temp skill point, so move_skill_point can never run ahead of
					// it.
					return Mathf.Clamp (move_skill_point_, 0, temp_skill_point_);
				}
				set {
					move_skill_point_ = Mathf.Clamp (value, 0, temp_skill_point_);
				}
			}

			/// <summary>
			/// Same test as IsDie, offered as a property; both read the clamped current_hp.
			/// </summary>
			public bool is_die {
				get {
					return current_hp <= 0;
				}
			}

			public bool IsDie ()
			{
				return current_hp <= 0;
			}
		}

		// ----------------------------------------------
		//		設定する値、演算に使われる値
		// ----------------------------------------------

		/// <summary>
		/// アルカナ自身のデータ.
		/// </summary>
		public Academy.Arcana.BattleArcanaData arcana { get; private set; }

		/// <summary>
		///	アルカナのパラメータクラス.
		/// </summary>
		public Parameter parameter { get; private set; }

		/// <summary>
		/// 鏡写し状態を獲得する.
		/// </summary>
		public bool is_reverse{ get; private set; }

		/// <summary>
		/// set makes UpdateParameter snap the skill bar straight to its target; move makes it
		/// animate toward the target.
		/// </summary>
		private enum ChargeType
		{
			set,
			move,
		}

		/// <summary>
		/// Integer mirror of the constants above; UpdateParameter and the SP checks use
		/// max_skill_point as the 100 that turns a skill point into a 0..1 slider value.
		/// </summary>
		public enum MaxNum
		{
			max_skill_point = 100,
			max_hp_alpha = 5,
		};


		/// <summary>
		/// 対象のマーカー
		/// </summary>
		public EfffectTargetMarker target_marker { get; private set; }


		/// <summary>
		/// Passed to ChangeDisplayStatus each Update. When false, the status icons are hidden
		/// unless a call forces them.
		/// </summary>
		public bool active_buff_status { get; set; }

		public string br = System.Environment.NewLine;

		#region オブジェクト参照部分

		[SerializeField]
		protected UISprite debuff_status_sprite;

		[SerializeField]
		protected List<GameObject> debuff_status_effects = new List<GameObject> ();

		[SerializeField]
		protected UISprite[] debuff_status_obj;

		[SerializeField]
		protected UISprite buff_status_sprite;

		[SerializeField]
		protected List<GameObject> buff_status_effects = new List<GameObject> ();

		/// <summary>
		/// デバフ時に発生させる効果
		/// </summary>
		[SerializeField]
		protected GameObject debuff_effect_obj;


		protected TweenPosition tween_pos;
		protected TweenScale tween_scale;

		/// <summary>
		/// アニメーション用データ
		/// </summary>
		[SerializeField]
		protected ArcanaAnimation animation_data;


		/// <summary>
		/// Hpのテキスト
		/// </summary>
		[SerializeField]
		protected	UILabel	hp_label;

		/// <summary>
		/// Index of the entry now on show in display_debuff and display_buff; ChangeDisplayStatus
		/// advances it and wraps it to 0.
		/// </summary>
		protected int current_display_debuff = 0;
		protected int current_display_buff = 0;
		/// <summary>
		/// Seconds left before the next icon change. It goes down each ChangeDisplayStatus call and
		/// is reset to status_update_time after a change.
		/// </summary>
		protected float status_delay_time = 0;

		/// <summary>
		/// Sprite index numbers built by SetDisplayStatus or SetDisplayOnlyStatus; see those
		/// methods for how each number is derived.
		/// </summary>
		protected List<int> display_debuff = new List<int> ();
		protected List<int> display_buff = new List<int> ();

		/// <summary>
		/// Hpバー
		/// </summary>
		[SerializeField]
		protected UISlider hp_bar;


		/// <summary>
		/// HPダメージバー
		/// </summary>
		[SerializeField]
		protected UISlider hp_damage_bar;

		/// <summary>
		/// スキルポイントバー
		/// </summary>
		[SerializeField]
		protected UISlider skill_bar;
		/// <summary>
		/// Set by SyncSkill and not read by this class.
		/// </summary>
		public bool skill_isUpdate;

		/// <summary>
		/// スキルポイント最大時に発生させる効果
		/// </summary>
		[SerializeField]
		protected GameObject skill_max_ef;


		/// <summary>
		/// 名前のラベル
		/// </summary>
		[SerializeField]
		protected UILabel name_label;

		/// <summary>
		/// レベルのラベル
		/// </summary>
		[SerializeField]
		protected UILabel lv_label;

		[SerializeField]
		protected BattleEffectAlcana effect_arcana;

		[SerializeField]
		protected	Material			default_material;

		[SerializeField]
		protected	Material			mono_material;


		/// <summary>
		/// クリティカル時のエフェクト
		/// </summary>
		[SerializeField]
		protected Transform	critical_effect_;

		/// <summary>
		/// Last value passed to SetStatus; it can only change through SetStatus.
		/// </summary>
		private	ArcanaStatus		_status;
		public ArcanaStatus status {
			get {
				return _status;
			}
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// エフェクトを獲得する.
		/// </summary>
		public BattleEffectAlcana effectArcana {
			get {
				return effect_arcana;
			}
		}
		/// <summary>
		/// 押下イベント
		/// </summary>
		public BattleObjectBase.PushBackDelegate<int> push_press { get; set; }
	
		/// <summary>
		/// リリースイベント
		/// </summary>
		public BattleObjectBase.PushBackDelegate<int> push_release { get; set; }
		/// <summary>
		/// クリックイベント
		/// </summary>
		public BattleObjectBase.PushBackDelegate<int> push_click { get; set; }

		#endregion

		#region 初期化系

		/// <summary>
		/// Must run before UpdateParameter, ChageSyncSkill and the other users of skill_bar. The
		/// base call comes first so that the base type's setup precedes the child lookups here.
		/// </summary>
		public override void Preparation (ArcanaBattleController in_controller)
		{
			base.Preparation (in_controller);

			target_marker = GetComponentInChildren<EfffectTargetMarker> ();

			// 初期値の設定
			SetStatus (ArcanaStatus.None);

			// The skill gauge starts empty, and active_buff_status = true lets Update start
			// showing status icons.
			skill_bar.value = 0;
			active_buff_status = true;
		}

		#endregion

		/// <summary>
		/// アルカナをセットする.
		/// </summary>
		public void SetReverse (bool isReverse)
		{
			is_reverse = isReverse;

		}

		/// <summary>
		/// アルカナのデータを設定する.
		/// </summary>
		public virtual void SetArcana (Academy.Arcana.BattleArcanaData in_data, bool isBattle = false, bool isFriend = false)
		{

			if (null != in_data) {

				// The stored data is a Clone, so later changes to in_data do not reach this
				// object.
				arcana = in_data.Clone ();

			} else {
				arcana = null;
			}
		}

		/// <summary>
		/// アルカナを変更する
		/// </summary>
		public void ChangeArcana (BattleArcanaData in_data)
		{

			SetArcana (in_data);
		}

		/// <summary>
		/// アルカナのパラメータを設定する(複製で)
		/// </summary>
		public void SetParameterClone (ArcanaObject.Parameter in_param)
		{
			// Stores the given instance itself; the caller passes a Clone when it needs the object
			// to have its own copy.
			parameter = in_param;
		}

		/// <summary>
		/// アルカナのパラメータを複製
		/// </summary>
		public ArcanaObject.Parameter GetParameterClone ()
		{
			// Throws if no parameter has been set, since parameter is dereferenced directly.
			return parameter.Clone ();
		}

		public virtual void SetSpriteDepth (int depth)
		{
		}

		public virtual void ResetSpriteDepth ()
		{
		}

		public virtual IEnumerator LoadArousalTexture ()
		{
			yield return null;
		}

		public virtual void ArousalTextureDestry ()
		{
		}

		public bool IsReceiveSkillType (SkillType type)
		{
			// Compares the stored int type against the enum's numeric value, in t_receive_skills
			// only.
			bool ret = parameter.t_receive_skills.Exists (sk => (sk.type == (int)type));

			return ret;
		}

		/// <summary>
		/// アルカナステータスの設定
		/// </summary>
		public virtual void ArcanaSetup ()
		{
			// Needs arcana set by SetArcana first; Die(false) then clears any dead state.
			name_label.text = arcana.name;

			Die (false);
		}

		/// <summary>
		/// パラメーターを反映する
		/// </summary>
		public void UpdateParameter ()
		{
			// After OnDestroy, or before SetParameterClone, parameter is null and nothing here
			// runs.
			if (null == parameter) {
				return;
			}

			// The HP bar is driven by the temp HP each frame, so AddDamage's change shows on the
			// next Update.
			SetHP (parameter.GetMaxHp (), parameter.GetTempHp ());

			// HP減少アニメーション用
			if (0f < parameter.GetAlphaHp ()) {
				// The fade counter drops 9 per second. From 5 it reaches 1 after about 0.44 s and
				// 0 after about 0.56 s. The bar's alpha is clamped to 1, so it stays opaque and
				// then fades out in about 0.11 s.
				parameter.SetAlphaHp (parameter.GetAlphaHp () - 9.0f * Time.deltaTime);
				hp_damage_bar.alpha = Mathf.Clamp (parameter.GetAlphaHp (), 0, 1);
			}

			// skill_point
			float temp_skill_point = parameter.GetTempSkillPoint () / (float)MaxNum.max_skill_point;

			// After UseSkill, skill_charge_type is set and the bar snaps to the target each frame
			// until ChageSyncSkill is called again with move.
			if (ChargeType.set == (ChargeType)skill_charge_type) {
				skill_bar.value = parameter.GetTempSkillPoint () / (float)MaxNum.max_skill_point;

			} else if (skill_bar.value < temp_skill_point) {
				// The step size comes from the animation curve evaluated at skill_bar_time_, which
				// keeps growing and is reset to 0 only by AddDamage. Example: a bar at 0.4 with a
				// target of 0.7 rises each frame until it passes 0.7 and is pinned there.
				skill_bar.value += animation_data.move_status_bar.Evaluate (skill_bar_time_ = skill_bar_time_ + Time.deltaTime);
				if (temp_skill_point <= skill_bar.value) {
					skill_bar.value = temp_skill_point;
				}
			} else if (temp_skill_point < skill_bar.value) {
				// Falling moves use three times the time step, so the curve advances faster on the
				// way down than on the way up.
				skill_bar.value -= animation_data.move_status_bar.Evaluate (skill_bar_time_ = skill_bar_time_ + Time.deltaTime * 3);
				if (skill_bar.value <= temp_skill_point) {
					skill_bar.value = temp_skill_point;
				}
			} else {
				// With the bar already equal to the target, it is written again so a curve
				// overshoot cannot leave it off.
				skill_bar.value = parameter.GetTempSkillPoint () / (float)MaxNum.max_skill_point;
			}
		}

		/// <summary>
		/// 必殺技を使う前に呼ばれる
		/// </summary>
		public virtual void UseSkill ()
		{
			// スキルゲージを0にする.
			ChageSyncSkill (-(int)MaxNum.max_skill_point, (int)ChargeType.set);
			// The ChageSyncSkill call above adds -100 with the set charge type: temp SP becomes 0
			// even when HP is 0, because the dead check skips only non-negative amounts, and the
			// next UpdateParameter snaps the bar to 0.
			skill_max_ef.SetActive (false);

		}
	
		/// <summary>
		/// 表示部分をリフレッシュ
		/// </summary>
		/// <param name="use_skill_continue">スキルを継続的に使うか</param>
		public virtual void RefreshDisplay (bool use_skill_continue = true)
		{
			// The max effect is shown only while temp SP is at 100; use_skill_continue is not read
			// by this class.
			skill_max_ef.SetActive (parameter.GetTempSkillPoint () >= (int)MaxNum.max_skill_point);

		}

		/// <summary>
		/// キャラクターにダメージを与える.
		/// </summary>
		public void AddDamage (int damage)
		{
			// A negative damage is a heal. Instead of changing HP here, iTween drives the temp HP
			// from its value to value+heal over 0.5 s through HPRecoveryUpdate, and SetTempHp caps
			// the result at max.
			if (damage < 0) {

				// iTween calls the onupdate method by name on this gameObject, so HPRecoveryUpdate
				// must keep its name.
				Hashtable moveArg = new Hashtable ();

				moveArg.Add ("from", parameter.GetTempHp ());
				moveArg.Add ("to", parameter.GetTempHp () + (-damage));
				moveArg.Add ("delay", 0);
				moveArg.Add ("time", 0.5f);
				moveArg.Add ("onupdate", "HPRecoveryUpdate");
				moveArg.Add ("easetype", iTween.EaseType.easeOutCubic);

				// Returns at once; the HP change happens over the following frames, while no fade
				// or death check runs for a heal.
				iTween.ValueTo (gameObject, moveArg);


			} else {

				// カウンター時のスキルポインタのMAX時、数値が戻って見えたので追加
				skill_bar_time_ = 0.0f;

				// 移動HPを設定する
				parameter.SetMoveHp (parameter.GetTempHp ());
				
				// Example: temp 80 of 100 with damage 30 leaves move 80 and temp 50.
				// UpdateParameter then draws the HP bar at 0.5 over a damage bar at 0.8. A damage
				// of 200 clamps temp to 0.
				parameter.SetTempHp (parameter.GetTempHp () - damage);
				parameter.SetTempHp (Mathf.Clamp (parameter.GetTempHp (), 0, parameter.GetMaxHp ()));

				// Die状態通知
				if (parameter.GetTempHp () == 0) {
					// Only an exact 0 counts as dead here; the clamp above guarantees that any
					// overkill lands on 0.
					Die (true);
				} else {
					Die (false);
				}


				// Hp減少アニメーション
				parameter.SetAlphaHp (5);
				// The damage bar starts at the pre-hit level with the fade counter at 5, and
				// UpdateParameter fades it out.
				hp_damage_bar.value = parameter.GetMoveHp () / (float)parameter.GetMaxHp ();


			}

		}


		/// <summary>
		/// Callback for the heal tween started in AddDamage; SetTempHp caps each value at max HP.
		/// </summary>
		public void HPRecoveryUpdate (int value)
		{
			parameter.SetTempHp (value);
		}

		/// <summary>
		/// HPに反映.
		/// </summary>
		public void SyncHP ()
		{
			// Makes the shown HP equal the battle HP with no damage-bar trail, since move HP is
			// set to the same value.
			parameter.SetTempHp (parameter.current_hp);
			parameter.SetMoveHp (parameter.current_hp);

		}

		/// <summary>
		/// スキルパラメータに反映
		/// </summary>
		public void SyncSkill (bool is_update = true)
		{
			// Replaces the temp SP with the current SP, the value the battle logic computed.
			skill_isUpdate = is_update;
			parameter.SetTempSkillPoint (parameter.GetCurrentSkillPoint ());
		
			// Clears the max flag when the gauge is not full, so the next fill can trigger
			// ActiveSkillMaxIcon's sound again.
			if (!GetSkillMax ()) {
				parameter.skill_max = false;
			}

			// The use-skill icon is always hidden, then the max icon is updated from whether the
			// gauge is now full.
			ActiveUseSkillIcon (false);
			ActiveSkillMaxIcon (GetSkillMax (), GetUseSkillActivate ());

		}

		/// <summary>
		/// Written by ChageSyncSkill and read by UpdateParameter to choose between snapping and
		/// animating the skill bar.
		/// </summary>
		private int skill_charge_type = (int)ChargeType.move;
		/// <summary>
		/// スキルパラメーターにコピー
		/// </summary>
		public void ChageSyncSkill (int skill_point, int charge_type = (int)ChargeType.move)
		{
			// The old temp SP is kept so the bar can be reset to it below and animate from there
			// to the new value.
			int temp_backup = parameter.GetTempSkillPoint ();
       
			// デッド状態だったらば処理を抜ける
			if (parameter.GetTempHp () <= 0 && skill_point >= 0) {
				// A dead character ignores gains and zero but still accepts negative amounts, so a
				// drain or UseSkill still empties the gauge.
				return;
			}
			// Step and sum are each clamped; example: temp 40 plus 30 gives 70, and temp 90 plus
			// 30 gives 100.
			parameter.AddTempSkillPoint (skill_point);

			if (!GetSkillMax ()) {
				parameter.skill_max = false;
			}
			ActiveUseSkillIcon (false);
			ActiveSkillMaxIcon (GetSkillMax (), GetUseSkillActivate ());

			// In the example above the bar is set back to 0.4 here, and UpdateParameter then moves
			// it up to 0.7 on the following frames.
			skill_charge_type = charge_type;
			// Dividing by a float keeps the fraction; with integer division 40/100 would give 0.
			skill_bar.value = temp_backup / (float)MaxNum.max_skill_point;

		}

		
		/// <summary>
		/// Curve time for the skill bar animation. Only AddDamage resets it to 0, so a skill bar
		/// move that starts after a hit begins again from the start of the curve.
		/// </summary>
		private float skill_bar_time_ = 0;
		/// <summary>
		/// スキルパラメーターにコピー
		/// </summary>
		public void EndSyncSkill (int skill_point)
		{
			// デッド状態だったらば処理を抜ける
			if (parameter.GetTempHp () <= 0) {
				// Unlike ChageSyncSkill, a dead character ignores negative amounts here as well.
				return;
			}

			parameter.AddTempSkillPoint (skill_point);
			// AddTempSkillPoint already keeps the value within 0..100, so this clamp leaves the
			// value unchanged.
			parameter.SetTempSkillPoint (Mathf.Clamp (parameter.GetTempSkillPoint (), 0, (int)MaxNum.max_skill_point));

			// The bar is not touched here; the next UpdateParameter moves it toward the new temp
			// SP.
			ActiveSkillMaxIcon (parameter.GetTempSkillPoint () >= (int)MaxNum.max_skill_point, GetUseSkillActivate ());

		}

		/// <summary>
		/// スキル(被)のパラメータに反映
		/// </summary>
		public void SyncReceiveSkills (List<SkillData> skills)
		{
			// The old list is emptied first, so a null or empty input leaves no received skills
			// rather than the previous ones.
			parameter.t_receive_skills.Clear ();

			if (null == skills || 0 >= skills.Count) {
				return;
			}

			for (int i = 0; i < skills.Count; i++) {
				parameter.t_receive_skills.Add (skills [i]);
			}
		}

		/// <summary>
		/// ゲージ制御用のHP設定
		/// </summary>
		public void SetHP (int max_value, int current_value)
		{
			// Float division, so a max_value of 0 gives NaN or infinity instead of throwing.
			hp_bar.value = (float)current_value / (float)max_value;
			// HPのテキスト
			if (hp_label == null) {
				return;
			}

			// Example: current 50, max 100 shows "50/100". The label is optional and is skipped
			// when not assigned.
			hp_label.text = string.Format ("{0}/{1}", current_value, max_value);
		}

		/// <summary>
		/// ゲージ制御用のスキル設定
		/// </summary>
		public void SetSkill (int max_value, int current_value)
		{
			skill_bar.value = (float)current_value / (float)max_value;
		}

		/// <summary>
		/// スキル値がMAXかどうか
		/// </summary>
		public bool GetSkillMax ()
		{
			// Reads the temp SP, so it reflects the gauge shown on screen, not the current SP from
			// the battle logic.
			return parameter.GetTempSkillPoint () >= (int)MaxNum.max_skill_point;
		}

		/// <summary>
		/// 死したかどうか.
		/// </summary>
		public void ArcanaDie ()
		{
			// Uses the temp HP, so it matches what the HP bar shows.
			Die (parameter.GetTempHp () <= 0);
		}

		/// <summary>
		/// 死亡状態かどうか.
		/// </summary>
		public bool IsArcanaDie ()
		{
			// A missing parameter counts as dead, which also covers calls made after OnDestroy.
			if (null == parameter) {
				return true;
			}
			return parameter.GetTempHp () <= 0;
		}

		#region アニメーション系関数

		/// <summary>
		/// アニメ設定用
		/// </summary>
		public virtual void EntryAnimation ()
		{
		}

		/// <summary>
		/// アニメメント用
		/// </summary>
		public virtual void WaitAnimation ()
		{
		}

		/// <summary>
		/// 移動攻撃処理
		/// </summary>
		public virtual void MoveAttackAnimation ()
		{
		}

		/// <summary>
		/// 攻撃用
		/// </summary>
		public virtual void AttackAnimation ()
		{
		}

		public virtual void AvoidAnimation ()
		{
		}

		public virtual void StopAnimation ()
		{
		}

		public virtual void DamageAnimation ()
		{
		}

		public virtual void PlayCritical ()
		{
			// battle_ comes from the base type; the pooled instance is given an
			// EndTimeDespawnEffect if it has none, then 1.5 s as its time.
			Transform obj = battle_.PoolObjectCreate (critical_effect_);

			EndTimeDespawnEffect comp = obj.GetComponent<EndTimeDespawnEffect> ();

			if (null == comp) {
				comp = obj.gameObject.AddComponent<EndTimeDespawnEffect> ();
			}
			comp.SetTime (status_update_time);
		}
		#endregion

		#region 画面表示の制御

		/// <summary>
		/// HP,残機、決め技ゲージのDisplay設定
		/// </summary>
		public virtual void InterfaceDisplay (bool isActive)
		{
			// The bars are switched on and off as objects, while the name and level labels are
			// only made transparent.
			SkillDisplay (isActive);
			HPDisplay (isActive);
			NameDisplay (isActive);
			LvDisplay (isActive);
		}

		/// <summary>
		/// Hpのディスプレイ設定
		/// </summary>
		public void HPDisplay (bool isActive)
		{
			hp_bar.gameObject.SetActive (isActive);
		}

		/// <summary>
		/// Spのディスプレイ設定
		/// </summary>
		public void SkillDisplay (bool isActive)
		{
			skill_bar.gameObject.SetActive (isActive);
		}

		/// <summary>
		/// 名前のディスプレイ設定
		/// </summary>
		public void NameDisplay (bool isActive)
		{
			// Alpha 0 hides the label but keeps its object active.
			name_label.alpha = isActive ? 1 : 0;
		}

		/// <summary>
		/// レベルのディスプレイ設定
		/// </summary>
		public void LvDisplay (bool isActive)
		{
			// The level label is optional and is skipped when not assigned.
			if (null == lv_label) {
				return;
			}
			lv_label.alpha = isActive ? 1 : 0;
		}

		/// <summary>
		/// 選択ディスプレイ
		/// </summary>
		/// <param name="alpha">
		/// If set to <c>true</c> alpha.
		/// </param>
		public virtual void ActiveSelectIcon (bool active, bool alpha = false)
		{

		}

		/// <summary>
		/// 決め技使用中の表示
		/// </summary>
		public virtual void UseArcanaSkill (bool isUseSkill)
		{
			// Stores the flag on the parameter before updating the icon, so both agree.
			parameter.use_skill = isUseSkill;
			ActiveUseSkillIcon (isUseSkill);
		}

		/// <summary>
		/// 決め技使用のアイコンをアクティブに
		/// </summary>
		public virtual void ActiveUseSkillIcon (bool active)
		{

		}

		/// <summary>
		/// 必殺技ゲージがMAXだったらば基本効果音がなる
		/// </summary>
		public virtual void ActiveSkillMaxIcon (bool active, bool use_skill)
		{
			// skill_max is a latch: the sound plays only on the change from not full to full, and
			// repeated calls while full stay silent until a call with active false clears the
			// latch.
			if (active && !parameter.skill_max) {
				parameter.skill_max = true;

				// The sound also needs battle_.isSkillBalloonView, but the latch is set either
				// way.
				if (battle_.isSkillBalloonView) {
					CRI.AtomAudioPlayer.Play ("BATTLE_SKILL_MAX", false, false);
				}

			} else if (!active) {
				// When active and the latch is already set, nothing changes.
				parameter.skill_max = false;
			}
		}

		/// <summary>
		/// 必殺技を使えるか
		/// </summary>
		public virtual bool GetUseSkillActivate ()
		{
			// Base answer is false; subclasses override it to report whether the skill can be
			// used.
			return false;
		}
		
		/// <summary>
		/// ミラーならば
		/// </summary>
		public virtual void SetReverseRotation ()
		{
		}

		public virtual void SetReversePosition ()
		{
			
		}

		/// <summary>
		/// 予言用の状態異常表示
		/// </summary>
		public void SetDisplayOnlyStatus (List<int> skills)
		{
			// Builds the icon lists from raw type ids instead of the parameter's received skills,
			// then forces a refresh. The number mapping is the same as in SetDisplayStatus.
			display_debuff.Clear ();
			display_buff.Clear ();

			// Walks every enum value from Poison up to numeric 9 and relies on those values being
			// consecutive.
			for (SkillType skill_type = SkillType.Poison; (int)skill_type <= 9; ++skill_type) {
				if (skills.Exists (s => (s == (int)skill_type))) {
					// The sprite number is the type's value minus 2; example: a type whose value
					// is 9 gives 7.
					display_debuff.Add ((int)skill_type - 3 + 1);
				}
			}
			{
				// EvilPoison always maps to 26, which ChangeDebuffStatus draws with sprite number
				// 25.
				SkillType skill_type = SkillType.EvilPoison;
				if (skills.Exists (s => (s == (int)skill_type))) {
					display_debuff.Add (26);
				}
				skill_type += 1;
			}
			{
				// Stacks are capped at 2: one PowDown gives 9, two or more give 10. DefDown below
				// gives 11 or 12.
				int count = skills.Where (s => (s == (int)SkillType.PowDown)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					// Values are added only when the count is positive, so a missing type adds
					// nothing.
					display_debuff.Add (8 + count);
				}
			}
			{
				int count = skills.Where (s => (s == (int)SkillType.DefDown)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_debuff.Add (10 + count);
				}
			}
			// Arousal maps to 0 and goes in the buff list. ChangeBuffStatus lights no effect for
			// it, since 0 - 1 is below the range.
			if (skills.Exists (s => (s == (int)SkillType.Arousal))) {
				display_buff.Add (0);
			}
			{
				// Buff numbers follow the same one-or-two rule: PowUp 13/14, DefUp 15/16, AgiUp
				// 17/18, AvoidanceUp 19/20, BeautyUp 21/22, CriticalUp 23/24, MagicAtkUp 26/27,
				// CoinAtkUp 28/29.
				int count = skills.Where (s => (s == (int)SkillType.PowUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (12 + count);
				}
			}
			{
				int count = skills.Where (s => (s == (int)SkillType.DefUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (14 + count);
				}
			}

			{
				int count = skills.Where (s => (s == (int)SkillType.AgiUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (16 + count);
				}
			}
			{
				int count = skills.Where (s => (s == (int)SkillType.AvoidanceUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (18 + count);
				}

			}
			{
				int count = skills.Where (s => (s == (int)SkillType.BeautyUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (20 + count);
				}

			}
			{
				int count = skills.Where (s => (s == (int)SkillType.CriticalUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (22 + count);
				}

			}
			{
				int count = skills.Where (s => (s == (int)SkillType.MagicAtkUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (25 + count);
				}

			}
			{
				int count = skills.Where (s => (s == (int)SkillType.CoinAtkUp)).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (27 + count);
				}

			}

			// add_time 2 is taken off the delay. From the 1.5 that UpdateStatusDelayTime sets, the
			// delay goes below zero, so the first icon shows at once.
			if (display_debuff.Count > 0 || display_buff.Count > 0) {
				ChangeDisplayStatus (true, true, 2f);
			}
		}

		/// <summary>
		/// 状態異常表示
		/// </summary>
		public void SetDisplayStatus ()
		{
			// Skips the rebuild only when both the current and the temp HP are at or below 0.
			if (parameter.IsDie () && parameter.GetTempHp () <= 0) {
				return;
			}

			// The old counts are kept so a list that has just become empty still forces a refresh
			// that hides its icon.
			int buff_num = display_buff.Count;
			int debuff_num = display_debuff.Count;

			// Same mapping as SetDisplayOnlyStatus, but membership and stack counts come from
			// t_receive_skills.
			display_debuff.Clear ();

			for (SkillType skill_type = SkillType.Poison; (int)skill_type <= 9; ++skill_type) {
				if (IsReceiveSkillType (skill_type)) {
					display_debuff.Add ((int)skill_type - 3 + 1);
				}
			}
			{
				SkillType skill_type = SkillType.EvilPoison;
				if (IsReceiveSkillType (skill_type)) {
					display_debuff.Add (26);
				}
				skill_type += 1;
			}
			{
				// Counts come from SkillManager.GetResaveSkills and are capped at 2 as above.
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.PowDown).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_debuff.Add (8 + count);
				}
			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.DefDown).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_debuff.Add (10 + count);
				}
			}

			display_buff.Clear ();

			// Arousal is tested with SkillManager.IsResaveSkill rather than IsReceiveSkillType.
			if (SkillManager.IsResaveSkill (parameter.t_receive_skills, SkillType.Arousal)) {
				display_buff.Add (0);

			}

			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.PowUp).Count ();
				count = Mathf.Clamp (count, 0, 2);
				if (count > 0) {
					display_buff.Add (12 + count);
				}
			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.DefUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {
					display_buff.Add (14 + count);
				}
			}

			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.AgiUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {
					display_buff.Add (16 + count);
				}
			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.AvoidanceUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {
					display_buff.Add (18 + count);
				}

			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.BeautyUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {

					display_buff.Add (20 + count);
				}

			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.CriticalUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {
					display_buff.Add (22 + count);
				}

			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.MagicAtkUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {
					display_buff.Add (25 + count);
				}

			}
			{
				int count = SkillManager.GetResaveSkills (parameter.t_receive_skills, SkillType.CoinAtkUp).Count ();
				count = Mathf.Clamp (count, 0, 2);

				if (count > 0) {
					display_buff.Add (27 + count);
				}

			}

			// Refreshes when either list has entries or has changed in size; example: debuffs
			// going from 2 to 0 still force a refresh, so the icon is hidden.
			if (display_debuff.Count > 0
				|| debuff_num != display_debuff.Count
				|| display_buff.Count > 0
				|| buff_num != display_buff.Count
				) {
				ChangeDisplayStatus (true, true, 2f);
			}
		}

		/// <summary>
		/// 状態異常示(一時代入用)
		/// </summary>
		public virtual void ChangeDisplayStatus (bool is_active, bool forcing = false, float add_time = 0)
		{
			// Runs from Update every frame with is_active = active_buff_status, and from the
			// Set*Status methods with forcing and add_time 2.
			if (null == parameter) {
				return;
			}

			// deltaTime is stored as fps and 1/deltaTime as local_fps; a deltaTime of 0 gives
			// infinity in float without throwing.
			float fps = Time.deltaTime;
			float local_fps = 1 / fps;

			// Each call takes the frame time plus add_time off the delay, so a forced call also
			// shortens the current icon's time.
			status_delay_time -= fps + add_time;
			// Returns early only on a normal call while the delay is still running and the frame
			// took longer than one second. Otherwise the method runs on, and the branches below
			// check the delay themselves.
			if (0 == add_time && 1f > local_fps && status_delay_time > 0) {
				return;
			}

			// Inactive and not forced: the debuff sprite and effect are hidden whatever the lists
			// hold.
			if (!is_active && !forcing) {
				if (debuff_status_sprite.gameObject.activeInHierarchy) {

					debuff_status_sprite.gameObject.SetActive (false);
				}

				if (debuff_effect_obj.activeInHierarchy) {
					debuff_effect_obj.SetActive (false);
				}

			} else if (parameter.GetTempHp () <= 0) {
				// At 0 temp HP, number 8 is shown on every call, without waiting for the delay and
				// regardless of the debuff list.
				debuff_status_sprite.alpha = 1f;
				if (!debuff_status_sprite.gameObject.activeInHierarchy) {

					debuff_status_sprite.gameObject.SetActive (true);
				}

				if (!debuff_effect_obj.activeInHierarchy) {
					debuff_effect_obj.SetActive (true);
				}
				// Number 8 uses sprite "btl_status_08" and effect slot 7, the slot that number 26
				// also lights.
				ChangeDebuffStatus (8);

			} else if (0 >= display_debuff.Count) {
				// An empty list hides the icon only when forced or when the delay has run out, so
				// the last icon stays for the rest of its time.
				if (forcing || status_delay_time <= 0) {
					if (debuff_status_sprite.gameObject.activeInHierarchy) {

						debuff_status_sprite.gameObject.SetActive (false);
					}

					if (debuff_effect_obj.activeInHierarchy) {
						debuff_effect_obj.SetActive (false);
					}
				}
			} else {
				// Changes icon only once the delay has run out, so each entry stays up for about
				// 1.5 s.
				if (status_delay_time <= 0) {

					// The index moves forward before showing. The <= test also resets it when the
					// list has shrunk: with 3 entries, 2 becomes 3 and wraps to 0; with 1 entry,
					// any index wraps to 0.
					current_display_debuff++;
					if (display_debuff.Count <= current_display_debuff) {
						current_display_debuff = 0;
					}

					// The two extra arguments are passed as 0 and are not read by this class's
					// ChangeDebuffStatus.
					ChangeDebuffStatus (display_debuff [current_display_debuff], 0, 0);

					if (!debuff_status_sprite.gameObject.activeInHierarchy) {
						debuff_status_sprite.gameObject.SetActive (true);
					}

					if (!debuff_effect_obj.activeInHierarchy) {
						debuff_effect_obj.SetActive (true);
					}
					debuff_status_sprite.alpha = 1f;
				}
			}

			// The buff icon follows the same rules, except that death hides it instead of showing
			// a dead marker.
			if (!is_active && !forcing) {
				if (IsBuffStatusSpriteActive ()) {

					ActiveBuffStatusSprite (false);
				}

			} else if (parameter.GetTempHp () <= 0 || 0 >= display_buff.Count) {
				// Dead or empty: hidden only when forced or once the delay is over.
				if (forcing || status_delay_time <= 0) {
					if (IsBuffStatusSpriteActive ()) {

						ActiveBuffStatusSprite (false);
					}
				}
			} else {
				// Rotates with its own index but shares the delay with the debuff icon, so both
				// change on the same frame.
				if (status_delay_time <= 0) {

					current_display_buff++;
					if (display_buff.Count <= current_display_buff) {
						current_display_buff = 0;
					}
					Debug.Log ("********* ArcanaObject::ChangeDisplayStatus *********");

					ChangeBuffStatus (display_buff [current_display_buff]);

					if (!IsBuffStatusSpriteActive ()) {
						ActiveBuffStatusSprite (true);
					}

					buff_status_sprite.alpha = 1f;
				}
			}
				
			// Restarts the delay only after it has run out, so a change always resets the timer to
			// 1.5 s.
			if (status_delay_time <= 0) {
				UpdateStatusDelayTime ();
			}
		}

		public void UpdateStatusDelayTime ()
		{
			// Copies status_update_time into the delay; ChangeDisplayStatus calls it after each
			// icon change.
			const float key_time = status_update_time;
			status_delay_time = key_time;
		}

		/// <summary>
		/// デバフステータス変更
		/// </summary>
		public virtual void ChangeDebuffStatus (int index, int args1 = 0, int args2 = 0)
		{
			// Number 26 is drawn with sprite 25. Sprite names are "btl_status_" plus the number
			// padded to two digits, for example "btl_status_09".
			if (index == 26) {
				debuff_status_sprite.spriteName = string.Format ("{0}{1:D2}", "btl_status_", 25);
			} else {
				debuff_status_sprite.spriteName = string.Format ("{0}{1:D2}", "btl_status_", index);
			}

			// Every effect is turned off first, so at most one effect is on after this method.
			for (int i = 0; i < debuff_status_effects.Count; i++) {
				if (null != debuff_status_effects [i]) {
					debuff_status_effects [i].SetActive (false);
				}
			}

			// Effect slots start at 0, so the slot is the number minus one.
			--index;
			// Number 26 becomes 25 here and lights slot 7, which requires the list to hold at
			// least eight entries. Other numbers light their slot only below Count - 1; for
			// example, 8 lights slot 7 when the list holds nine or more.
			if (index == 25 && null != debuff_status_effects [7]) {
				debuff_status_effects [7].SetActive (true);
			} else if (0 <= index && index < debuff_status_effects.Count - 1
				&& null != debuff_status_effects [index]
				) {
				debuff_status_effects [index].SetActive (true);
			}

		}

		/// <summary>
		/// バフステータス変更
		/// </summary>
		public virtual void ChangeBuffStatus (int index)
		{
			// Same sprite naming as debuffs; example: 13 gives "btl_status_13" and lights effect
			// slot 12.
			buff_status_sprite.spriteName = string.Format ("{0}{1:D2}", "btl_status_", index);

			for (int i = 0; i < buff_status_effects.Count; i++) {
				if (null != buff_status_effects [i]) {
					buff_status_effects [i].SetActive (false);
				}
			}
			// Arousal's 0 becomes -1 here, so its sprite shows with no effect; numbers beyond the
			// list's size also light nothing.
			--index;
			if (0 <= index && index < buff_status_effects.Count && null != buff_status_effects [index]
				) {
				buff_status_effects [index].SetActive (true);
			}

		}

		public virtual void ChangeDisplayStatusProphecy (List<int> receive_skills)
		{
		}

		public virtual void ChangeDebuffStatusProphecy (int index, int args1 = 0, int args2 = 0)
		{
		}

		public virtual void ChangeDebuffStatusProphecyReset ()
		{
		}

		/// <summary>
		/// Empties both number lists and turns off every effect. The sprites keep their state until
		/// the next ChangeDisplayStatus call.
		/// </summary>
		public void ResetBuffStatus ()
		{
			display_debuff.Clear ();
			display_buff.Clear ();

			for (int i = 0; i < buff_status_effects.Count; i++) {
				if (null != buff_status_effects [i]) {

					buff_status_effects [i].SetActive (false);
				}
			}
			for (int i = 0; i < debuff_status_effects.Count; i++) {
				if (null != debuff_status_effects [i]) {

					debuff_status_effects [i].SetActive (false);
				}
			}
		}

		/// <summary>
		/// 勝敗後の復活.
		/// </summary>
		public virtual void Continue ()
		{
			// Icons are reset before the HP restore, so the revived character shows no old
			// statuses.
			ResetBuffStatus ();
      
			Die (false);

			// With no parameter, only the display reset and the animation run.
			if (null != parameter) {
				parameter.Continue ();
			}
			WaitAnimation ();
		}

		/// <summary>
		/// タイムリープ復活.
		/// </summary>
		public virtual void Survival ()
		{
			// Unlike Continue, icon lists are kept and the parameter's Survival sets the HP to 1
			// instead of max.
			Die (false);

			if (null != parameter) {
				parameter.Survival ();
			}
			WaitAnimation ();
		}

		/// <summary>
		/// (死亡状態処理の反映)
		/// </summary>
		public virtual void Die (bool isDie)
		{
			// Die(false) does nothing more in this class; only a death stops the animation.
			if (null == parameter) {
				return;
			}
			
			// The combination of battle type 2 and battle_id 4 returns before StopAnimation.
			if ((int)AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 && parameter.battle_id == 4) {
				return;
			}


			if (isDie) {
				StopAnimation ();
			}
		}

		public virtual void SetDieMatelial (bool is_die)
		{
		}

		public virtual void SetDieMatelialViewOnly (bool is_die)
		{
		}

		#endregion


		#region タップ系

		/// <summary>
		/// タップ判定(押し)
		/// </summary>
		protected virtual void Press ()
		{
			// Each handler gets the character's battle_id; an unset handler is skipped.
			if (null != push_press) {
				push_press (parameter.battle_id);
			}
		}

		/// <summary>
		/// タップ判定(離し)
		/// </summary>
		protected virtual void Release ()
		{
			if (null != push_release) {
				push_release (parameter.battle_id);
			}
		}

		/// <summary>
		/// クリック判定
		/// </summary>
		protected virtual void Click ()
		{
			if (null != push_click) {
				push_click (parameter.battle_id);
			}
		}

		#endregion

		/// <summary>
		/// The buff sprite is switched by activating its object, while the debuff sprite is also
		/// given an alpha in ChangeDisplayStatus.
		/// </summary>
		private void ActiveBuffStatusSprite (bool in_active)
		{
			buff_status_sprite.gameObject.SetActive (in_active);
		}

		private bool IsBuffStatusSpriteActive ()
		{
			return buff_status_sprite.gameObject.activeInHierarchy;
		}

		#region MonoBehaviourメゾット郡

		/// <summary>
		/// Flipped on each OnPress call instead of reading a pressed state, so presses and releases
		/// alternate; a missed call would put them out of step.
		/// </summary>
		protected bool is_press = false;

		/// <summary>
		/// 押した瞬間
		/// </summary>
		private void OnPress ()
		{

			// The first call counts as a press and the next as a release.
			is_press = !is_press;

			if (is_press) {
				Press ();
			} else {
				Release ();
			}

		}

		private void OnClick ()
		{

			Click ();
		}

		/// <summary>
		/// (オーバーライド用)動的処理
		/// </summary>
		protected virtual void OnUpdate ()
		{
			// Subclasses that override this must call the base to keep the gauges updated.
			UpdateParameter ();
		}

		private void Update ()
		{
			// Status icons are handled before gauges on every frame.
			ChangeDisplayStatus (active_buff_status);

			OnUpdate ();
		}

		#endregion


		#region アニメーション設定メゾット郡
		protected override void OnDestroy ()
		{
			// The base cleanup runs first; afterwards parameter is null, and only methods that
			// check it for null, such as UpdateParameter, ChangeDisplayStatus, Die and
			// IsArcanaDie, do nothing instead of failing.
			base.OnDestroy ();

			if (null != parameter) {
				parameter.t_receive_skills.Clear ();
				parameter.receive_skills.Clear ();
			}

			tween_pos = null;
			tween_scale = null;

			// Lists are emptied before their references are dropped, so objects still holding the
			// same lists see them empty.
			display_debuff.Clear ();
			display_buff.Clear ();
			debuff_status_sprite = null;
			debuff_status_obj = null;
			buff_status_sprite = null;
			debuff_effect_obj = null;
			debuff_status_effects.Clear ();
			buff_status_effects.Clear ();
			animation_data = null;
			hp_label = null;
			hp_bar = null;
			hp_damage_bar = null;
			skill_bar = null;
			skill_max_ef = null;
			name_label = null;
			lv_label = null;
			effect_arcana = null;
			default_material = null;
			mono_material = null;
			critical_effect_ = null;
			arcana = null;
			parameter = null;
			target_marker = null;

		}
		#endregion

		public void SetStatus (ArcanaStatus in_status)
		{
			
			// The stored status is updated before the hook runs, so an override that reads status
			// sees the new value.
			_status = in_status;

			// Each known status calls its matching virtual hook; only None has a body in this
			// class.
			switch (status) {
			case ArcanaStatus.None:
				None ();
				break;
			case ArcanaStatus.Miss:						Miss();						break;
			case ArcanaStatus.Arousal:					Arousal();					break;
			case ArcanaStatus.Poison:					Poison();					break;
			case ArcanaStatus.DeadlyPoison:				DeadlyPoison();				break;
			case ArcanaStatus.Paralysis:				Paralysis();				break;
			case ArcanaStatus.Threat:					Threat();					break;
			case ArcanaStatus.Sleep:					Sleep();					break;
			case ArcanaStatus.Curse:					Curse();					break;
			case ArcanaStatus.Bewitching:				Bewitching();				break;
			case ArcanaStatus.Admire:					Admire();					break;
			case ArcanaStatus.PoisonCure:				PoisonCure();				break;
			case ArcanaStatus.ParalysisCure:			ParalysisCure();			break;
			case ArcanaStatus.ThreatCure:				ThreatCure();				break;
			case ArcanaStatus.SleepCure:				SleepCure();				break;
			case ArcanaStatus.CurseCure:				CurseCure();				break;
			case ArcanaStatus.BewitchingCure:			BewitchingCure();			break;
			case ArcanaStatus.AdmireCure:				AdmireCure();				break;
			case ArcanaStatus.PowDown:					PowDown();					break;
			case ArcanaStatus.DefDown:					DefDown();					break;
			case ArcanaStatus.AgiDown:					AgiDown();					break;
			case ArcanaStatus.BeautyDown:				BeautyDown();				break;
			case ArcanaStatus.AvoidanceDown:			AvoidanceDown();			break;
			case ArcanaStatus.CounterDown:				CounterDown();				break;
			case ArcanaStatus.ChargeDown:				ChargeDown();				break;
			case ArcanaStatus.CriticalDown:				CriticalDown();				break;
			case ArcanaStatus.PowUp:					PowUp();					break;
			case ArcanaStatus.DefUp:					DefUp();					break;
			case ArcanaStatus.AgiUp:					AgiUp();					break;
			case ArcanaStatus.BeautyUp:					BeautyUp();					break;
			case ArcanaStatus.AvoidanceUp:				AvoidanceUp();				break;
			case ArcanaStatus.CounterUp:				CounterUp();				break;
			case ArcanaStatus.ChargeUP:					ChargeUP();					break;
			case ArcanaStatus.CriticalUp:				CriticalUp();				break;
			case ArcanaStatus.Recovery:					Recovery();					break;
			case ArcanaStatus.Resuscitation:			Resuscitation();			break;
			case ArcanaStatus.Guard:					Guard();					break;
			case ArcanaStatus.BarrierAttack:			BarrierAttack();			break;
			case ArcanaStatus.BarrierRemoval:			BarrierRemoval();			break;
			case ArcanaStatus.BarrierRepair:			BarrierRepair();			break;

			// Any value without a case is only logged; the status field has already been changed.
			default:
				Debug.LogError("skill type mismatch");
				break;
			}
		}

		protected virtual void None ()
		{
			// None hides the debuff sprite by alpha only; its object stays active.
			debuff_status_sprite.alpha = 0f;
		}
		protected virtual void Miss ()
		{
		}	
		protected virtual void Arousal ()						{}
		protected virtual void Poison ()						{}
		protected virtual void DeadlyPoison ()						{}
		protected virtual void Paralysis ()						{}
		protected virtual void Threat ()						{}
		protected virtual void Sleep ()						{}
		protected virtual void Curse ()						{}
		protected virtual void Bewitching ()						{}
		protected virtual void Admire ()						{}
		protected virtual void PoisonCure ()						{}
		protected virtual void ParalysisCure ()						{}
		protected virtual void ThreatCure ()						{}
		protected virtual void SleepCure ()						{}
		protected virtual void CurseCure ()						{}
		protected virtual void BewitchingCure ()						{}
		protected virtual void AdmireCure ()						{}
		protected virtual void PowDown ()						{}
		protected virtual void DefDown ()						{}
		protected virtual void AgiDown ()						{}
		protected virtual void BeautyDown ()						{}
		protected virtual void AvoidanceDown ()						{}
		protected virtual void CounterDown ()						{}
		protected virtual void ChargeDown ()						{}
		protected virtual void CriticalDown ()						{}
		protected virtual void PowUp ()						{}
		protected virtual void DefUp ()						{}
		protected virtual void AgiUp ()						{}
		protected virtual void BeautyUp ()						{}
		protected virtual void AvoidanceUp ()						{}
		protected virtual void CounterUp ()						{}
		protected virtual void ChargeUP ()						{}
		protected virtual void CriticalUp ()						{}
		protected virtual void Recovery ()						{}
		protected virtual void Resuscitation ()						{}
		protected virtual void Guard ()						{}
		protected virtual void BarrierAttack ()						{}
		protected virtual void BarrierRemoval ()						{}
		protected virtual void BarrierRepair ()						{}

	}


}
