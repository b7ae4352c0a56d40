/*
 * Confirmation panel for a friend major arcana room. start fills the labels from the room status,
 * presets the help toggle from the server's flag, and binds Go and Back; both buttons record the
 * choice in is_go_ and then call on_select. The caller reads isGo and isHelp and later calls
 * close, which runs the handler given to setEnd once.
 */
using UnityEngine;
using System;
using Academy.UI;

namespace Academy.ArcanaBattle.BattleSelect
{
	/// <summary>
	/// フレンド大アルカナの確認 (挑むか・応援を頼むか)
	/// </summary>
	public class FriendMajorConfirm : MonoBehaviour
	{
		[SerializeField] private GameObject		root_;
		[SerializeField] private UILabel		arcana_label_;		// 大アルカナと Lv
		[SerializeField] private UILabel		pp_label_;			// 使うPP / 持っているPP
		[SerializeField] private UILabel		right_label_;		// 使う戦闘権
		[SerializeField] private UILabel		hp_label_;			// 残りHP(%)
		[SerializeField] private UILabel		join_label_;		// 参加人数
		[SerializeField] private UIToggle		help_toggle_;		// 応援を頼む
		[SerializeField] private ButtonTemplate	go_button_;
		[SerializeField] private ButtonTemplate	back_button_;

		private API.BattleGetFriendMajorStatusData	status_;
		private Action	on_select_;
		private Action	on_end_;
		private bool	is_go_;

		/// <summary>
		/// 確認を開く. 挑むか戻るかを選ぶと on_select
		/// </summary>
		public void start(API.BattleGetFriendMajorStatusData status, Action on_select)
		{
			status_ = status;
			on_select_ = on_select;
			is_go_ = false;

			API.FriendMajorStatus info = status.info;
			arcana_label_.text = GameSystem.arcana_manager.GetArcanaData(info.arcana_id).name + " Lv" + info.arcana_lv;
			right_label_.text = info.use_right.ToString();
			hp_label_.text = info.hp_percent + "%";
			join_label_.text = info.join_num.ToString();
			// A nonzero help value turns the toggle on. The player may still change it before
			// isHelp is read.
			help_toggle_.value = info.help != 0;
			updatePP();

			go_button_.SetDelegate(PushGo);
			back_button_.SetDelegate(PushBack);
			root_.SetActive(true);
		}

		public bool isGo()
		{
			return is_go_;
		}

		public bool isHelp()
		{
			return help_toggle_.value;
		}

		/// <summary>
		/// 閉じ終わったときの処理
		/// </summary>
		public void setEnd(Action on_end)
		{
			on_end_ = on_end;
		}

		public void close(bool is_anime)
		{
			if (is_anime)
			{
				TweenAlpha.Begin(root_, 0.2f, 0f);
			}
			root_.SetActive(false);
			if (null != on_end_)
			{
				Action end = on_end_;
				// The handler is cleared before it runs, so repeated close calls run it only once
				// per setEnd.
				on_end_ = null;
				end();
			}
		}

		public void updatePP()
		{
			int use_pp = status_ != null && status_.info != null ? status_.info.use_pp : 0;
			// For a room costing 30 with 120 PP held, the label shows "30/120". A missing status
			// or info shows 0 as the cost.
			pp_label_.text = use_pp + "/" + GameSystem.user.parameter.pp;
		}

		private void PushGo(int flag)
		{
			is_go_ = true;
			Select();
		}

		private void PushBack(int flag)
		{
			is_go_ = false;
			Select();
		}

		private void Select()
		{
			if (null != on_select_)
			{
				on_select_();
			}
		}
	}
}
