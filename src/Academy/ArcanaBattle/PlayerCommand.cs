/*
 * Tracks the player's MP and prophecy points in battle and drives the command buttons, skill list,
 * arcana skill dialog and prophecy-up effect, reporting each press outward through the push
 * delegates. Preparation must run first: it fills MP, hooks the buttons and builds the skill list.
 * MP for a chosen skill is held in decided_mp_ and handed back whenever the list is rebuilt, so
 * SetPlayerSkill undoes a choice. Daily print goals gather in print_flags until PrintClear sends
 * them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Academy.GameData;
using Academy.Skill;
using Academy.UI;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// プレイヤーのコマンド (スキル・予言・アルカナスキルの確認) 
	/// Holds the player's MP and prophecy points, lists the player skills and reports each choice
	/// through its push delegates.
	/// </summary>
	[AddComponentMenu("ArcanaBattle/PlayerCommand")]
	public class PlayerCommand : BattleObjectBase
	{
		//! 予言ポイントの最大
		private const int max_prophecy_point = 3;

		/// <summary>
		/// 戦闘中に達成したデイリープリントの課題
		/// </summary>
		public enum PrintID
		{
			ArcanaSelect,		// アルカナを選んだ
			SpecialSkillFinish,	// 必殺技でとどめを刺した
			AutoButtole,		// オートバトル
		}

		/// <summary>
		/// 達成した課題 (中断データに残す)
		/// </summary>
		[Serializable]
		public class PrintFlags
		{
			/// <summary>
			/// Each PrintID is stored once, as its int value, because PrintClearFlag skips ids
			/// already present.
			/// </summary>
			public List<int> clear_ids = new List<int>();
		}

		[SerializeField] public UIPanel				player_command_panel_;
		[SerializeField] private SkillConfirmation	skill_confirmation_;
		[SerializeField] private SkillPanel			skill_panel_prefab_;
		[SerializeField] private UIGrid				skill_grid_;
		[SerializeField] private GameObject			skill_list_root_;
		[SerializeField] private ButtonTemplate		skill_button_;
		[SerializeField] private ButtonTemplate		prophecy_button_;
		[SerializeField] private ButtonTemplate		watch_button_;
		[SerializeField] private ButtonTemplate		skill_out_area_;
		[SerializeField] private List<UISprite>		prophecy_points_;
		[SerializeField] private GameObject			prophecy_up_effect_;
		[SerializeField] private MpBar				mp_bar_;

		private List<SkillPanel>	skill_panels_ = new List<SkillPanel>();
		/// <summary>
		/// MP taken for the skill picked in DecisionPlayerSkill, or 0 when none is held;
		/// SetPlayerSkill adds it back to current_mp.
		/// </summary>
		private int					decided_mp_;
		/// <summary>
		/// Index of the arcana whose skill dialog is open, or -1; ArcanaSkillConfirmation reads it
		/// when the dialog answers.
		/// </summary>
		private int					arcana_index_ = -1;
		/// <summary>
		/// Set while the skill list is open so a second skill button press is ignored; cleared by
		/// SkillOutAreaSelect and clear_isMove, not by DecisionPlayerSkill.
		/// </summary>
		private bool				is_move_;

		#region アクセサ
		public SkillConfirmation	skill_confirmation		{ get { return skill_confirmation_; } }
		public int					current_mp				{ get; set; }
		public int					current_prophecy_point	{ get; set; }
		public bool					used_prophecy			{ get; set; }
		public PrintFlags			print_flags				{ get; set; }

		//! 予言ポイントが上がった (オーバーチャージの判定用)
		public bool					prophecy_up_			{ get; private set; }
		/// <summary>
		/// Random value drawn by each PlayProphecyUp, in 0 to 9999; it stays until the next call.
		/// </summary>
		public int					seed_					{ get; private set; }

		public PushDelegate				push_watch					{ get; set; }
		public PushDelegate				push_skill_open				{ get; set; }
		public PushDelegate				push_skill_cansel			{ get; set; }
		public PushDelegate				push_prophecy				{ get; set; }
		public PushBackDelegate<int>	push_skill_select			{ get; set; }
		public PushDelegate				push_skill_close			{ get; set; }
		public PushDelegate				push_prophecy_up_end		{ get; set; }
		public PushBackDelegate<int>	push_arcana_skill_decision	{ get; set; }
		public PushDelegate				push_arcana_skill_cansel	{ get; set; }
		#endregion

		public PlayerCommand()
		{
			// Runs when the component is created, so print_flags already holds an empty list
			// before any PrintClearFlag.
			print_flags = new PrintFlags();
		}

		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);

			current_mp = GameSystem.user.GetTotalMP();
			current_prophecy_point = 0;
			used_prophecy = false;

			if (mp_bar_ != null)
			{
				mp_bar_.SetData(in_controller);
			}
			skill_button_.SetDelegate(PushSkillButton);
			prophecy_button_.SetDelegate(PushProphecyButton);
			watch_button_.SetDelegate(PushWatchButton);
			skill_out_area_.SetDelegate(PushOutArea);
			skill_list_root_.SetActive(false);
			prophecy_up_effect_.SetActive(false);
			SetPlayerSkill();
			UpdataProphecyButton();
		}

		#region MP
		public void reset(int mp)
		{
			// Clamped to 0 up to total MP, e.g. total 50 and mp 80 give 50. decided_mp_ is zeroed
			// before SetPlayerSkill so the held MP is not added on top of the new value.
			current_mp = Mathf.Clamp(mp, 0, GameSystem.user.GetTotalMP());
			decided_mp_ = 0;
			SetPlayerSkill();
		}

		public void PlayerMPMAX()
		{
			reset(GameSystem.user.GetTotalMP());
		}
		#endregion

		#region プレイヤーのスキル
		/// <summary>
		/// スキルの一覧を作り直す (決めていたスキルのMPは戻す)
		/// </summary>
		public void SetPlayerSkill()
		{
			// Example: current_mp 18 with 12 held becomes 30 before the panels are rebuilt;
			// zeroing the held amount makes a second call add nothing.
			current_mp += decided_mp_;
			decided_mp_ = 0;

			foreach (SkillPanel panel in skill_panels_)
			{
				// Old panels are destroyed, then one panel is made per skill id in the container's
				// player skill list, each given the refunded current_mp.
				Destroy(panel.gameObject);
			}
			skill_panels_.Clear();

			foreach (int skill_id in AppGameData.temporary.arcana_battle_container.GetPlayerSkills())
			{
				SkillPanel panel = Instantiate(skill_panel_prefab_);
				panel.transform.parent = skill_grid_.transform;
				panel.transform.localScale = Vector3.one;
				panel.SetData(SkillManager.GetSkillData(skill_id), current_mp, this);
				panel.SetDelegate(PushSkillPanel);
				skill_panels_.Add(panel);
			}
			skill_grid_.Reposition();
		}

		/// <summary>
		/// スキルを決めた: MPを使って一覧を閉じる
		/// </summary>
		public void DecisionPlayerSkill()
		{
			SkillData skill = SkillManager.GetSkillData(AppGameData.temporary.arcana_battle_container.use_player_skill);
			// A negative skill MP counts as 0, so a choice never raises MP; e.g. 30 MP and a 12 MP
			// skill leave 18 with 12 held.
			decided_mp_ = Mathf.Max(skill.mp, 0);
			current_mp -= decided_mp_;
			skill_confirmation_.gameObject.SetActive(false);
			skill_list_root_.SetActive(false);
			CRI.AtomAudioPlayer.Play("BATTLE_SKILL_DECISION", false);
		}

		/// <summary>
		/// 確認ダイアログでキャンセル: 一覧に戻る
		/// </summary>
		public void ConfirmationSelect(int flag)
		{
			skill_confirmation_.gameObject.SetActive(false);
			if (null != push_skill_close)
			{
				push_skill_close();
			}
		}

		/// <summary>
		/// 一覧の外を押した: 一覧を閉じる
		/// </summary>
		public void SkillOutAreaSelect()
		{
			skill_list_root_.SetActive(false);
			is_move_ = false;
		}

		private void PushSkillButton(int flag)
		{
			if (is_move_)
			{
				return;
			}
			is_move_ = true;
			skill_list_root_.SetActive(true);
			if (null != push_skill_open)
			{
				push_skill_open();
			}
		}

		private void PushSkillPanel(int skill_id)
		{
			if (null != push_skill_select)
			{
				push_skill_select(skill_id);
			}
		}

		/// <summary>
		/// Closes the list and unlocks the skill button before telling the listener of the cancel.
		/// </summary>
		private void PushOutArea(int flag)
		{
			SkillOutAreaSelect();
			if (null != push_skill_cansel)
			{
				push_skill_cansel();
			}
		}
		#endregion

		#region アルカナスキル
		/// <summary>
		/// アルカナスキルの確認を開く
		/// </summary>
		public void OpenArcanaSkill(int index, int skill_id, bool use_skill, int depth, int card_depth)
		{
			// Stored so the dialog's answer reaches DecideArcanaSkill or CancelArcanaSkill with
			// this index.
			arcana_index_ = index;
			skill_confirmation_.gameObject.SetActive(true);
			UIPanel panel = skill_confirmation_.GetComponent<UIPanel>();
			if (panel != null)
			{
				// Keeps the dialog above the card: depth 10 and card_depth 12 give 13, while depth
				// 20 and card_depth 12 give 20.
				panel.depth = Mathf.Max(depth, card_depth + 1);
			}
			// ArcanaSkillConfirmation is the dialog's callback; it receives 1 for decide and
			// anything else for cancel.
			skill_confirmation_.SetArcanaSkillData(skill_id, ArcanaSkillConfirmation, use_skill);
		}

		public int GetArcanaSkillConfirmationDepth()
		{
			return skill_confirmation_.GetDepth();
		}

		/// <summary>
		/// アルカナを押してスキルを決める
		/// </summary>
		public void DecideArcanaSkill(int index)
		{
			skill_confirmation_.gameObject.SetActive(false);
			// Reset before the delegate runs, so a listener that opens another dialog keeps the
			// new index it sets.
			arcana_index_ = -1;
			if (null != push_arcana_skill_decision)
			{
				push_arcana_skill_decision(index);
			}
		}

		/// <summary>
		/// アルカナを押してスキルをやめる
		/// </summary>
		public void CancelArcanaSkill(int index)
		{
			skill_confirmation_.gameObject.SetActive(false);
			arcana_index_ = -1;
			if (null != push_arcana_skill_cansel)
			{
				push_arcana_skill_cansel();
			}
		}

		/// <summary>
		/// 確認ダイアログ: 1 決定 それ以外 キャンセル
		/// </summary>
		private void ArcanaSkillConfirmation(int flag)
		{
			if (flag == 1)
			{
				DecideArcanaSkill(arcana_index_);
			}
			else
			{
				CancelArcanaSkill(arcana_index_);
			}
		}
		#endregion

		#region 予言
		/// <summary>
		/// 予言の権限: ポイントが貯まりきるまでは自分で予言を使う
		/// </summary>
		public void GetProphecyAuthority()
		{
			// True while fewer than 3 points are held and false at 3; callers read the flag from
			// the container after this call.
			AppGameData.temporary.arcana_battle_container.abs_prophecy_authority = current_prophecy_point < max_prophecy_point;
		}

		public void AddProphecyPoint()
		{
			// Clamped at 3, so a fourth call keeps 3. The point sprites are not redrawn here;
			// PlayProphecyUp or UpdataProphecyButton does that.
			current_prophecy_point = Mathf.Clamp(current_prophecy_point + 1, 0, max_prophecy_point);
		}

		/// <summary>
		/// コンティニューしたときは予言ポイントが全部貯まる
		/// </summary>
		public void AddContinueProphecyPoint()
		{
			current_prophecy_point = max_prophecy_point;
			UpdataProphecyButton();
		}

		/// <summary>
		/// 予言ポイントが上がる演出. 終わったら push_prophecy_up_end
		/// </summary>
		public void PlayProphecyUp()
		{
			// Stays true after the effect ends; only ProphecyUpCancel clears it.
			prophecy_up_ = true;
			seed_ = UnityEngine.Random.Range(0, 10000);
			UpdataProphecyButton();
			// push_prophecy_up_end is called about one second later unless ProphecyUpCancel stops
			// the coroutine first.
			StartCoroutine(ProphecyUp());
		}

		private IEnumerator ProphecyUp()
		{
			prophecy_up_effect_.SetActive(true);
			CRI.AtomAudioPlayer.Play("BATTLE_PROPHECY_UP", false);
			yield return new WaitForSeconds(1.0f);
			prophecy_up_effect_.SetActive(false);
			if (null != push_prophecy_up_end)
			{
				push_prophecy_up_end();
			}
		}

		public void ProphecyUpCancel()
		{
			// Stops every coroutine started on this component, so the pending push_prophecy_up_end
			// is never called.
			StopAllCoroutines();
			prophecy_up_ = false;
			prophecy_up_effect_.SetActive(false);
		}

		public void Prophecy_interfaceOpen()
		{
			prophecy_button_.gameObject.SetActive(true);
			UpdataProphecyButton();
		}

		public void Prophecy_toNormal()
		{
			prophecy_button_.ResetLayer();
			UpdataProphecyButton();
		}

		/// <summary>
		/// 予言ポイントの表示と予言ボタンの有効
		/// </summary>
		public void UpdataProphecyButton()
		{
			for (int i = 0; i < prophecy_points_.Count; i++)
			{
				// Point sprite i is lit when i is below the count: 2 points light sprites 0 and 1.
				prophecy_points_[i].enabled = i < current_prophecy_point;
			}
			if (0 < current_prophecy_point)
			{
				prophecy_button_.ResetLayer();
			}
			else
			{
				prophecy_button_.OutLayer();
			}
		}

		private void PushProphecyButton(int flag)
		{
			// With no point the press is ignored and push_prophecy is not called.
			if (current_prophecy_point <= 0)
			{
				return;
			}
			// The point is spent and the display updated before the listener is told.
			current_prophecy_point--;
			used_prophecy = true;
			UpdataProphecyButton();
			if (null != push_prophecy)
			{
				push_prophecy();
			}
		}

		private void PushWatchButton(int flag)
		{
			if (null != push_watch)
			{
				push_watch();
			}
		}
		#endregion

		#region デイリープリント
		public void PrintClearFlag(PrintID id)
		{
			if (!print_flags.clear_ids.Contains((int)id))
			{
				print_flags.clear_ids.Add((int)id);
			}
		}

		/// <summary>
		/// 達成した課題を送る
		/// </summary>
		public IEnumerator PrintClear(MonoBehaviour mono)
		{
			// Runs on the given component, waiting for each send in turn; the list is emptied only
			// after the last send returns, so stopping midway keeps every id.
			foreach (int id in print_flags.clear_ids)
			{
				yield return mono.StartCoroutine(GameSystem.daily_print.PrintClearApi(id));
			}
			print_flags.clear_ids.Clear();
		}
		#endregion

		#region ボタン
		public void clear_isMove()
		{
			is_move_ = false;
		}

		/// <summary>
		/// 見るボタン: 0 で押せる
		/// </summary>
		public void SeeButton(int flag)
		{
			if (flag == 0)
			{
				watch_button_.ResetLayer();
			}
			else
			{
				watch_button_.OutLayer();
			}
		}

		public override void AllDelegateClear()
		{
			// Clears the base class's delegates and then all nine push delegates, so later presses
			// reach no listener.
			base.AllDelegateClear();
			push_watch = null;
			push_skill_open = null;
			push_skill_cansel = null;
			push_prophecy = null;
			push_skill_select = null;
			push_skill_close = null;
			push_prophecy_up_end = null;
			push_arcana_skill_decision = null;
			push_arcana_skill_cansel = null;
		}
		#endregion
	}
}
