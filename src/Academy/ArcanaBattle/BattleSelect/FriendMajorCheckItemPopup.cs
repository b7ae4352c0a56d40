/*
 * Payment choice popup for a friend major arcana battle. start resets every result flag, fills the
 * labels, shows either the free ticket button alone or the PP and battle right buttons, and binds
 * all of them. A payment button runs Decide, which fetches the room status again before it sets
 * is_goBattle or is_timeout, while cancel ends with both still false. The caller reads the flags
 * and status inside on_end, which is cleared before it runs, so it fires at most once per start.
 */
using UnityEngine;
using System;
using System.Collections;
using Academy.UI;

namespace Academy.ArcanaBattle.BattleSelect
{
	/// <summary>
	/// フレンド大アルカナに挑むときの支払いの確認 (PP・戦闘権・無料チケット)
	/// Before a room is entered or joined, its state is fetched again; a room that is no longer
	/// open ends the popup with is_timeout.
	/// </summary>
	public class FriendMajorCheckItemPopup : MonoBehaviour
	{
		/// <summary>
		/// 部屋の種類
		/// </summary>
		public enum RoomType
		{
			Create,			// 開催する
			TicketCreate,	// 無料チケットで開催する
			In,				// 開催中の部屋に入る
			Help,			// フレンドの部屋を手伝う
		}

		[SerializeField] private UIPanel		panel_;
		[SerializeField] private UILabel		name_label_;		// 大アルカナ
		[SerializeField] private UILabel		lv_label_;
		[SerializeField] private GameObject		master_mode_obj_;	// 達人
		[SerializeField] private GameObject		help_obj_;			// 応援を頼む
		[SerializeField] private ButtonTemplate	pp_button_;
		[SerializeField] private ButtonTemplate	right_button_;
		[SerializeField] private ButtonTemplate	free_ticket_button_;
		[SerializeField] private ButtonTemplate	cancel_button_;

		private RoomType	type_;
		private Action		on_end_;

		public bool		is_goBattle		{ get; private set; }
		public bool		is_usePP		{ get; private set; }
		public bool		is_useRight		{ get; private set; }
		public bool		is_freeTicket	{ get; private set; }
		public bool		is_timeout		{ get; private set; }
		//! 最後に取得した部屋の状態
		public API.BattleGetFriendMajorStatusData status { get; private set; }

		/// <summary>
		/// 確認を開く. 選び終わったら on_end
		/// </summary>
		public void start(string name, int lv, bool is_master, bool is_help, RoomType type, Academy.Friend.FriendData friend, Action on_end, int depth = 0)
		{
			type_ = type;
			on_end_ = on_end;
			is_goBattle = false;
			is_usePP = false;
			is_useRight = false;
			is_freeTicket = false;
			is_timeout = false;

			name_label_.text = name;
			lv_label_.text = "Lv" + lv;
			master_mode_obj_.SetActive(is_master);
			help_obj_.SetActive(is_help);
			// A depth of 0 or less keeps the panel's current depth.
			if (0 < depth)
			{
				panel_.depth = depth;
			}

			// 無料チケットで開催するときはチケットだけ
			bool ticket = type == RoomType.TicketCreate;
			free_ticket_button_.gameObject.SetActive(ticket);
			pp_button_.gameObject.SetActive(!ticket);
			right_button_.gameObject.SetActive(!ticket);
			if (GameSystem.user.item_data.battle_right <= 0)
			{
				// With no battle rights left, OutLayer is applied to the right button, which is
				// still bound below.
				right_button_.OutLayer();
			}

			pp_button_.SetDelegate(flag => StartCoroutine(Decide(true, false, false)));
			right_button_.SetDelegate(flag => StartCoroutine(Decide(false, true, false)));
			free_ticket_button_.SetDelegate(flag => StartCoroutine(Decide(false, false, true)));
			cancel_button_.SetDelegate(flag => End());
			gameObject.SetActive(true);
		}

		/// <summary>
		/// 支払いを決めた: 部屋の状態を確かめてから戦闘へ
		/// </summary>
		private IEnumerator Decide(bool pp, bool right, bool free_ticket)
		{
			// The chosen payment is recorded before the request, so it stays set even when the
			// status check fails.
			is_usePP = pp;
			is_useRight = right;
			is_freeTicket = free_ticket;

			API.GetFriendMajorStatusAPI api = new API.GetFriendMajorStatusAPI(this);
			api.SetPostParam(new API.BattleGetFriendMajorStatusPost());
			yield return StartCoroutine(api.RequestToPost());
			status = api.data;

			// A failed request or a nonzero code leaves both is_goBattle and is_timeout false, so
			// the caller sees neither a battle nor a timeout.
			if (status != null && status.code == 0)
			{
				// 入る部屋は開催中でなければならない
				is_timeout = type_ == RoomType.In && !API.GetFriendMajorStatusAPI.is_enter(status.status);
				is_goBattle = !is_timeout;
			}
			End();
		}

		private void End()
		{
			if (null != on_end_)
			{
				// The handler is cleared before it runs, so a later button press, or cancel after
				// Decide, does not call it again.
				Action end = on_end_;
				on_end_ = null;
				end();
			}
		}

		public void destroy()
		{
			pp_button_.DelegateClear();
			right_button_.DelegateClear();
			free_ticket_button_.DelegateClear();
			cancel_button_.DelegateClear();
			on_end_ = null;
			status = null;
		}
	}
}
