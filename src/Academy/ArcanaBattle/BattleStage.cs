/*
 * Requests the stage list from the server, builds one button per stage, and routes presses through
 * callbacks to either a yes/no confirm or a PP/battle-right/cancel payment popup. loadStageData
 * must finish first, because open and getStageInfo read the list it stores. selected_index_ is the
 * shared state: stage presses and the payment view set it, every popup button passes it to the
 * caller's callback, and resetBackButton_List sets it back to -1. SetBattleStageLocalPp subtracts
 * the chosen stage's PP cost locally, clamped at zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.UI;
using API;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 戦場選択
	/// Loads the stage list from the server, shows it, and asks how to pay for the chosen stage
	/// (PP, battle right or cancel).
	/// </summary>
	[AddComponentMenu("ArcanaBattle/BattleStage")]
	public class BattleStage : MonoBehaviour
	{
		/// <summary>
		/// One int callback type serves both stage indices and result codes.
		/// </summary>
		public delegate void StageCallback(int flag);

		[SerializeField] private UIPanel			panel_;
		[SerializeField] private UIGrid				stage_grid_;
		[SerializeField] private ButtonTemplate		stage_button_prefab_;
		[SerializeField] private ButtonTemplate		back_button_;
		[SerializeField] private ButtonTemplate		close_button_;
		[SerializeField] private GameObject			pay_popup_;			// 支払いの確認
		[SerializeField] private UILabel			pay_text_label_;
		[SerializeField] private ButtonTemplate		pp_button_;
		[SerializeField] private ButtonTemplate		right_button_;
		[SerializeField] private ButtonTemplate		cancel_button_;
		[SerializeField] private UILabel			pp_label_;			// PP
		[SerializeField] private UISlider			pp_bar_;
		[SerializeField] private UILabel			right_label_;		// 戦闘権
		[SerializeField] private GameObject			yesno_popup_;		// はい・いいえ
		[SerializeField] private ButtonTemplate		yes_button_;
		[SerializeField] private ButtonTemplate		no_button_;

		private BattleStageList			list_;
		/// <summary>
		/// Last result of loadStageData: -1 with no response, the server code otherwise, or 1 after
		/// a successful ticket request.
		/// </summary>
		private int						error_code_;
		/// <summary>
		/// -1 means no stage is chosen, and SetBattleStageLocalPp then does nothing.
		/// </summary>
		private int						selected_index_ = -1;
		private List<ButtonTemplate>	stage_buttons_ = new List<ButtonTemplate>();
		private StageCallback			choice_func_;
		private StageCallback			pay_pp_func_;
		private StageCallback			pay_right_func_;
		private StageCallback			pay_cancel_func_;
		/// <summary>
		/// Kept so resetBackButton_List can point the back button at it again.
		/// </summary>
		private StageCallback			back_func_;

		/// <summary>
		/// 戦場の一覧を取得する. 結果は getErrorCode: 0 一覧を取得 1 戦闘権を使って開始 それ以外 エラー
		/// </summary>
		public IEnumerator loadStageData(int useTicket, bool escapeBigArcana, StageCallback on_end = null)
		{
			list_ = null;
			GetStageListAPI api = new GetStageListAPI(this);
			BattleGetStageListPost post = new BattleGetStageListPost();
			post.is_useticket = useTicket;
			// The server takes 0 or 1 here, so the bool is mapped to an int.
			post.is_avoidBigArcana = escapeBigArcana ? 1 : 0;
			api.SetPostParam(post);
			yield return StartCoroutine(api.RequestToPost());

			// A missing response becomes -1, so callers see an error instead of success.
			error_code_ = (api.data != null) ? api.data.code : -1;
			if (error_code_ == 0)
			{
				list_ = api.data.getStageResponse;
				if (useTicket == 1)
				{
					// A successful ticket request reports 1 so callers can tell a ticket start
					// from a plain fetch; the list is still stored.
					error_code_ = 1;
				}
			}
			if (null != on_end)
			{
				on_end(error_code_);
			}
		}

		public List<BattleStageInfo> getList()
		{
			return list_ != null ? list_.stageList : null;
		}

		public BattleStageInfo getStageInfo(int index)
		{
			// Has no bounds or null check, so callers must have a loaded list and pass a valid
			// index.
			return list_.stageList[index];
		}

		public int getErrorCode()
		{
			return error_code_;
		}

		/// <summary>
		/// 一覧を開く
		/// </summary>
		public void open(bool is_open, StageCallback choice, StageCallback back, StageCallback close)
		{
			choice_func_ = choice;
			back_func_ = back;
			stage_grid_.gameObject.SetActive(true);
			back_button_.SetDelegate(new ButtonTemplate.DelegateFlag(back));
			close_button_.SetDelegate(new ButtonTemplate.DelegateFlag(close));

			// Buttons from an earlier open are destroyed first, so reopening does not stack
			// duplicates.
			foreach (ButtonTemplate button in stage_buttons_)
			{
				Destroy(button.gameObject);
			}
			stage_buttons_.Clear();
			List<BattleStageInfo> list = getList();
			for (int i = 0; i < list.Count; i++)
			{
				ButtonTemplate button = Instantiate(stage_button_prefab_);
				button.transform.parent = stage_grid_.transform;
				button.transform.localScale = Vector3.one;
				// The list index becomes the button's flag, which PushStage stores as the
				// selection.
				button.return_flag = i;
				button.SetDelegate(PushStage);
				UILabel label = button.GetComponentInChildren<UILabel>();
				if (label != null)
				{
					label.text = list[i].stage_name;
				}
				stage_buttons_.Add(button);
			}
			stage_grid_.Reposition();
			setPP();
			gameObject.SetActive(true);
			// The object is activated either way; is_open only decides whether the panel is
			// enabled.
			panel_.enabled = is_open;
		}

		/// <summary>
		/// 一覧を開き、戦場を選んだらはい・いいえで確かめる (マイルームの戦闘メニュー).
		/// flag is the code loadStageData ended with; only 0 (a list was read) opens the list.
		/// With yesno_only the list is not shown and the first stage goes straight to the confirm.
		/// The close button acts as back.
		/// </summary>
		public void open(bool is_open, bool yesno_only, int flag, StageCallback choice, StageCallback yes, StageCallback no, StageCallback back)
		{
			// Code 1 (ticket start), any error, or a missing list leaves the list closed.
			if (flag != 0 || getList() == null)
			{
				return;
			}
			// Wraps the caller's choice so each stage press also shows the yes/no popup; a "no"
			// first clears the popups and the selection, then calls the caller's no.
			StageCallback confirm = index =>
			{
				if (null != choice)
				{
					choice(index);
				}
				StartCoroutine(viewYesNo(true, yes, i => { resetBackButton_List(); if (null != no) no(i); }));
			};
			// The close button runs close() and then the back callback, so both buttons end in the
			// caller's back handler.
			open(is_open, confirm, back, i => { close(); if (null != back) back(i); });
			if (yesno_only && getList().Count > 0)
			{
				yesnoOnly();
				// Acts as a press on stage 0, which sets the selection and shows the confirm at
				// once.
				PushStage(0);
			}
		}

		/// <summary>
		/// はい・いいえを選ばせる
		/// </summary>
		public IEnumerator viewYesNo(bool is_view, StageCallback yes, StageCallback no)
		{
			// The handlers read selected_index_ when pressed, not when bound, so they report the
			// stage selected at that moment.
			yes_button_.SetDelegate(flag => { yesno_popup_.SetActive(false); yes(selected_index_); });
			no_button_.SetDelegate(flag => { yesno_popup_.SetActive(false); no(selected_index_); });
			yesno_popup_.SetActive(is_view);
			yield return null;
		}

		/// <summary>
		/// 戻るボタンを一覧に戻す (確認を閉じる)
		/// </summary>
		public void resetBackButton_List()
		{
			selected_index_ = -1;
			pay_popup_.SetActive(false);
			yesno_popup_.SetActive(false);
			back_button_.SetDelegate(new ButtonTemplate.DelegateFlag(back_func_));
		}

		/// <summary>
		/// 戦場が一つなので一覧は出さず、確認だけにする
		/// </summary>
		public void yesnoOnly()
		{
			stage_grid_.gameObject.SetActive(false);
		}

		public void close()
		{
			pay_popup_.SetActive(false);
			yesno_popup_.SetActive(false);
			panel_.enabled = false;
			gameObject.SetActive(false);
		}

		public void destroy()
		{
			Destroy(gameObject);
		}

		private void PushStage(int index)
		{
			selected_index_ = index;
			if (null != choice_func_)
			{
				choice_func_(index);
			}
		}

		/// <summary>
		/// PP・戦闘権・キャンセルを選ばせる
		/// </summary>
		public IEnumerator viewPpRightCancel(int index, StageCallback use_pp, StageCallback use_right, StageCallback use_cancel, string text_scene)
		{
			// Setting the selection here lets this popup be opened without a stage press.
			selected_index_ = index;
			pay_pp_func_ = use_pp;
			pay_right_func_ = use_right;
			pay_cancel_func_ = use_cancel;

			BattleStageInfo info = getStageInfo(index);
			pay_text_label_.text = info.stage_name + System.Environment.NewLine + info.detail;
			pp_button_.SetDelegate(PushPayPP);
			right_button_.SetDelegate(PushPayRight);
			cancel_button_.SetDelegate(PushPayCancel);
			// 足りないほうは押せない
			if (GameSystem.user.parameter.pp < info.use_pp)
			{
				pp_button_.OutLayer();
			}
			else
			{
				pp_button_.ResetLayer();
			}
			// Each cost is checked on its own: with 20 PP, a 30 PP cost and enough battle rights,
			// only the battle-right option stays usable.
			if (GameSystem.user.item_data.battle_right < info.use_ticket)
			{
				right_button_.OutLayer();
			}
			else
			{
				right_button_.ResetLayer();
			}
			pay_popup_.SetActive(true);
			yield return null;
		}

		/// <summary>
		/// PPのバーと戦闘権の数も出して選ばせる
		/// </summary>
		public IEnumerator viewPpRightCancelAndPpbarRightUI(int index, StageCallback use_pp, StageCallback use_right, StageCallback use_cancel, string text_scene)
		{
			// Refreshes the PP text and bar before they are shown, since PP may have changed since
			// open.
			setPP();
			right_label_.text = GameSystem.user.item_data.battle_right.ToString();
			pp_bar_.gameObject.SetActive(true);
			right_label_.gameObject.SetActive(true);
			yield return StartCoroutine(viewPpRightCancel(index, use_pp, use_right, use_cancel, text_scene));
		}

		/// <summary>
		/// 選んだ戦場のPPを手元で先に減らす
		/// </summary>
		public void SetBattleStageLocalPp()
		{
			// Returns early with no list, no selection (-1), or an index past the end.
			if (list_ == null || selected_index_ < 0 || list_.stageList.Count <= selected_index_)
			{
				return;
			}
			// Clamped at zero: 20 PP minus a 30 PP cost leaves 0, not -10.
			GameSystem.user.parameter.pp = Mathf.Max(GameSystem.user.parameter.pp - list_.stageList[selected_index_].use_pp, 0);
		}

		public void setPP()
		{
			int max_pp = GameSystem.user.parameter.max_pp;
			pp_label_.text = GameSystem.user.parameter.pp + "/" + max_pp;
			// A max of zero shows an empty bar instead of dividing by zero; 45 of 90 fills half.
			pp_bar_.value = max_pp > 0 ? (float)GameSystem.user.parameter.pp / max_pp : 0f;
		}

		private void PushPayPP(int flag)
		{
			// Each payment button hides the popup, then passes the stored selection, not the
			// button's flag, to its callback.
			pay_popup_.SetActive(false);
			pay_pp_func_(selected_index_);
		}

		private void PushPayRight(int flag)
		{
			pay_popup_.SetActive(false);
			pay_right_func_(selected_index_);
		}

		private void PushPayCancel(int flag)
		{
			pay_popup_.SetActive(false);
			pay_cancel_func_(selected_index_);
		}
	}
}
