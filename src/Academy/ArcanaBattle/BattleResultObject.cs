/*
 * Drives the battle result screen. SetData reads the finished battle from the temporary battle
 * container and fills the party rows, the gold label and the capture meter. The caller then steps
 * through the experience, capture roulette, arcana mix, transfer and friend request panels, and
 * each step reports its end through a delegate property the caller assigns. Preparation must run
 * first, because it wires the buttons and the roulette's end callback. The shared Next button
 * closes whichever panel is open, checking them in a fixed order, and AllDelegateClear drops every
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Academy.Arcana;
using Academy.GameData;
using Academy.UI;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 戦闘結果
	/// The result screen: experience of the party, the capture roulette and its outcome, and the
	/// arcana mix, transfer and friend request steps, each reported through its push delegate.
	/// </summary>
	[AddComponentMenu("ArcanaBattle/BattleResultObject")]
	public class BattleResultObject : BattleObjectBase
	{
		//! 新しく捕獲したときの光の時間
		private const float new_capture_time = 2.0f;

		[SerializeField] private List<ResultArcana>	result_arcana_;			// 味方の経験値
		[SerializeField] private ResultRoulette		roulette_;				// 捕獲ルーレット
		[SerializeField] private ButtonTemplate		roulette_stop_button_;	// ルーレットの停止
		[SerializeField] private GameObject			exp_result_root_;
		[SerializeField] private GameObject			capture_result_root_;	// 捕獲した
		[SerializeField] private GameObject			non_capture_result_root_;	// 捕獲できなかった
		[SerializeField] private GameObject			arcana_mix_root_;		// 合成
		[SerializeField] private GameObject			trans_result_root_;		// 移転
		[SerializeField] private GameObject			friend_request_root_;	// フレンド申請
		[SerializeField] private ButtonTemplate		next_button_;			// 次へ
		[SerializeField] private ButtonTemplate		skip_button_;			// スキップ
		[SerializeField] private ButtonTemplate		friend_yes_button_;
		[SerializeField] private ButtonTemplate		friend_no_button_;
		[SerializeField] private UILabel			gold_label_;			// 獲得ゴールド
		[SerializeField] private UILabel			damage_label_;			// 大アルカナへのダメージ

		private bool	is_move_roulette_;
		/// <summary>
		/// This is the server's roulette outcome. RouletteStopEnd treats 0 as not captured and any
		/// other value as captured, including the -1 kept when no roulette result was received.
		/// </summary>
		private int		capture_result_ = -1;

		#region アクセサ
		public List<ResultArcana>			result_arcana			{ get { return result_arcana_; } }
		public bool							is_all_level_up			{ get; private set; }
		public bool							is_new_capture			{ get; private set; }
		public int							roulette_probability	{ get; private set; }

		public PushDelegate					push_arcana_mix_end		{ get; set; }
		public PushDelegate					push_skip				{ get; set; }
		public PushDelegate					push_capture_end		{ get; set; }
		public PushDelegate					push_level_up_end		{ get; set; }
		public PushDelegate					push_trans_end			{ get; set; }
		public PushBackDelegate<bool>		push_roulette_end		{ get; set; }
		public PushBackDelegate<bool>		push_friend				{ get; set; }
		public PushBackDelegate<float>		new_capture_update		{ get; set; }
		#endregion

		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
			roulette_.push_end = RouletteStopEnd;
			roulette_stop_button_.SetDelegate(PushRouletteStop);
			next_button_.SetDelegate(PushNext);
			skip_button_.SetDelegate(PushSkip);
			// These flags come back as the argument to PushFriend, which reports true only for 1.
			friend_yes_button_.return_flag = 1;
			friend_no_button_.return_flag = 0;
			friend_yes_button_.SetDelegate(PushFriend);
			friend_no_button_.SetDelegate(PushFriend);
			HideAllResult();
		}

		#region 結果のデータ
		/// <summary>
		/// 味方と獲得した経験値、捕獲率をセットする
		/// </summary>
		public void SetData()
		{
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			roulette_probability = ABC.battle_environment.capture;
			gold_label_.text = ABC.battle_environment.return_gold.ToString();
			capture_result_ = ABC.battle_environment.roulette_result != null ? ABC.battle_environment.roulette_result.captureResult : -1;

			for (int i = 0; i < result_arcana_.Count; i++)
			{
				// A row is shown only when the entry list has an element at the same index. Rows
				// past the end of the list, or every row when the list is null, are hidden.
				BattleArcanaData arcana = (ABC.battle_arcana_entry_list != null && i < ABC.battle_arcana_entry_list.Count) ? ABC.battle_arcana_entry_list[i] : null;
				result_arcana_[i].gameObject.SetActive(arcana != null);
				if (arcana != null)
				{
					// The manager's owned copy of the arcana is used when it exists. When
					// GetHasArcanaData returns null, the battle entry itself is shown instead.
					result_arcana_[i].SetParameter(GameSystem.arcana_manager.GetHasArcanaData(arcana.id) ?? arcana, true, false);
				}
			}
			roulette_.MeterSet(roulette_probability);
			is_all_level_up = false;
			is_new_capture = false;
		}

		/// <summary>
		/// 大アルカナ戦: 経験値ではなく与えたダメージを出す
		/// </summary>
		public void SetDataOfMajor()
		{
			ArcanaBattleContainer ABC = AppGameData.temporary.arcana_battle_container;
			damage_label_.text = ABC.battle_environment.total_damage.ToString();
			damage_label_.gameObject.SetActive(true);
			// Major battles offer no capture, so the probability becomes 0. This must follow
			// SetData, which would otherwise overwrite it with the battle's capture value.
			roulette_probability = 0;
		}
		#endregion

		#region 経験値
		/// <summary>
		/// 経験値の加算を始める. 全員のレベルアップが終わったら push_level_up_end
		/// </summary>
		public void ExpResultStart()
		{
			exp_result_root_.SetActive(true);
			is_all_level_up = false;
			List<API.BattleEndData> end_data = AppGameData.temporary.arcana_battle_container.battle_environment.battle_end_data_list_;
			// Both counters are static and shared by every row. They are reset here, and
			// max_arcana is then counted as the number of visible rows.
			ResultArcana.max_arcana = 0;
			ResultArcana.end_arcana = 0;
			foreach (ResultArcana arcana in result_arcana_)
			{
				if (!arcana.gameObject.activeSelf)
				{
					continue;
				}
				ResultArcana.max_arcana++;
			}
			for (int i = 0; i < result_arcana_.Count; i++)
			{
				if (!result_arcana_[i].gameObject.activeSelf)
				{
					continue;
				}
				// Row i pairs with entry i, as in SetData. Experience is matched by arcana id in
				// the end data, and an arcana with no end data, or a null list, adds 0.
				BattleArcanaData arcana = AppGameData.temporary.arcana_battle_container.battle_arcana_entry_list[i];
				API.BattleEndData data = end_data == null ? null : end_data.FirstOrDefault(d => d.arcanaId == arcana.id);
				result_arcana_[i].AddExp(data == null ? 0 : data.exp);
			}
			StartCoroutine(WaitLevelUp());
		}

		private IEnumerator WaitLevelUp()
		{
			// Polls once per frame until every visible row reports is_levelup_end. Hidden rows are
			// ignored, so an empty slot cannot hold the wait open.
			while (result_arcana_.Exists(a => a.gameObject.activeSelf && !a.is_levelup_end))
			{
				yield return null;
			}
			is_all_level_up = true;
			if (null != push_level_up_end)
			{
				push_level_up_end();
			}
		}
		#endregion

		#region 捕獲
		public void HideRouletteStopButton()
		{
			roulette_stop_button_.gameObject.SetActive(false);
		}

		public bool IsMoveRouletteMeter()
		{
			// is_move_roulette_ is set by ResumeRoulette and cleared only in RouletteStopEnd, so
			// this stays true through the stop animation even if the meter's own flag drops.
			return is_move_roulette_ || roulette_.is_move;
		}

		/// <summary>
		/// 中断から戻ったときのルーレット
		/// </summary>
		public void ResumeRoulette()
		{
			roulette_.gameObject.SetActive(true);
			is_move_roulette_ = true;
			roulette_.RouletteStart();
			// At 100% or more the button stays hidden and the stop begins at once, so a certain
			// capture needs no tap.
			roulette_stop_button_.gameObject.SetActive(roulette_probability < 100);
			if (roulette_probability >= 100)
			{
				PushRouletteStop(0);
			}
		}

		/// <summary>
		/// ルーレットを止める. 捕獲したときは捕獲率の中、しなかったときは外で止まる
		/// </summary>
		private void PushRouletteStop(int flag)
		{
			roulette_stop_button_.gameObject.SetActive(false);
			// Example with a probability of 40: a result of 0 (not captured) stops at Lerp(40,
			// 100, 0.5) = 70, above the rate. Any other result stops at 40 × 0.5 = 20, inside it.
			float stop = capture_result_ == 0
				? Mathf.Lerp(roulette_probability, 100f, 0.5f)
				: roulette_probability * 0.5f;
			roulette_.StopStart(stop);
		}

		private void RouletteStopEnd()
		{
			is_move_roulette_ = false;
			RouletteEnd(capture_result_ != 0);
		}

		/// <summary>
		/// ルーレットが終わった
		/// </summary>
		public void RouletteEnd(bool capture)
		{
			roulette_.capture_view(capture);
			if (null != push_roulette_end)
			{
				push_roulette_end(capture);
			}
		}

		/// <summary>
		/// 捕獲したアルカナをセット (中断から戻ったとき)
		/// </summary>
		public void resume_setCaptureData()
		{
			BattleArcanaData enemy = AppGameData.temporary.arcana_battle_container.battle_enemy;
			// The capture counts as new when the manager has no data in the enemy's suit slot.
			// Without an enemy, is_new_capture is false.
			is_new_capture = enemy != null && GameSystem.arcana_manager.arcana_data[enemy.suit] == null;
		}

		public void HideExceptCaptureResult()
		{
			HideAllResult();
			capture_result_root_.SetActive(true);
		}

		public void HideExceptNonCaptureResult()
		{
			HideAllResult();
			non_capture_result_root_.SetActive(true);
		}

		/// <summary>
		/// 捕獲した: 新しいアルカナなら光らせる
		/// </summary>
		public void CaptureResultOpen()
		{
			resume_setCaptureData();
			capture_result_root_.SetActive(true);
			CRI.AtomAudioPlayer.Play("BATTLE_CAPTURE", false);
			// The glow is requested only for a new capture with a listener set, and it is passed
			// new_capture_time, which is 2 seconds.
			if (is_new_capture && null != new_capture_update)
			{
				new_capture_update(new_capture_time);
			}
		}

		public void NotCaptureResultOpen()
		{
			non_capture_result_root_.SetActive(true);
		}

		public void CaptureEnd()
		{
			// Only the two capture outcome panels and the roulette are hidden here; every other
			// panel keeps its state.
			capture_result_root_.SetActive(false);
			non_capture_result_root_.SetActive(false);
			roulette_.gameObject.SetActive(false);
		}
		#endregion

		#region 合成・移転・フレンド
		public void ArcanaMixStart()
		{
			HideAllResult();
			arcana_mix_root_.SetActive(true);
			CRI.AtomAudioPlayer.Play("BATTLE_ARCANA_MIX", false);
		}

		public void TransResultStart()
		{
			HideAllResult();
			trans_result_root_.SetActive(true);
		}

		public void FriendRequestStart()
		{
			HideAllResult();
			friend_request_root_.SetActive(true);
		}

		private void PushFriend(int flag)
		{
			friend_request_root_.SetActive(false);
			if (null != push_friend)
			{
				push_friend(flag == 1);
			}
		}
		#endregion

		#region ボタン
		/// <summary>
		/// 次へ: 今出ている結果を閉じる
		/// </summary>
		private void PushNext(int flag)
		{
			// The first active panel in the order mix, transfer, capture outcome wins, so one
			// press fires at most one of these delegates. The capture panels stay visible; only
			// push_capture_end is called.
			if (arcana_mix_root_.activeSelf)
			{
				arcana_mix_root_.SetActive(false);
				if (null != push_arcana_mix_end)
				{
					push_arcana_mix_end();
				}
			}
			else if (trans_result_root_.activeSelf)
			{
				trans_result_root_.SetActive(false);
				if (null != push_trans_end)
				{
					push_trans_end();
				}
			}
			else if (capture_result_root_.activeSelf || non_capture_result_root_.activeSelf)
			{
				if (null != push_capture_end)
				{
					push_capture_end();
				}
			}
			else if (is_all_level_up && null != push_level_up_end)
			{
				push_level_up_end();
			}
		}

		private void PushSkip(int flag)
		{
			foreach (ResultArcana arcana in result_arcana_)
			{
				if (arcana.gameObject.activeSelf)
				{
					// Only visible rows are skipped, and push_skip is notified after all of them.
					arcana.SkipLevelUp();
				}
			}
			if (null != push_skip)
			{
				push_skip();
			}
		}

		private void HideAllResult()
		{
			exp_result_root_.SetActive(false);
			capture_result_root_.SetActive(false);
			non_capture_result_root_.SetActive(false);
			arcana_mix_root_.SetActive(false);
			trans_result_root_.SetActive(false);
			friend_request_root_.SetActive(false);
			// The major-battle damage label is hidden together with the panels, so every step that
			// calls HideAllResult also removes it.
			damage_label_.gameObject.SetActive(false);
		}

		public override void AllDelegateClear()
		{
			base.AllDelegateClear();
			push_arcana_mix_end = null;
			push_skip = null;
			push_capture_end = null;
			push_level_up_end = null;
			push_trans_end = null;
			push_roulette_end = null;
			push_friend = null;
			new_capture_update = null;
		}
		#endregion
	}
}
