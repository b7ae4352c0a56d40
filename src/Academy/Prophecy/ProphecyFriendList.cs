/*
 * Shows the friends who answered one choice of the selected prophecy and handles picking one of
 * them. FriendListView must run first: it stores the parent popup and choice number, sets the
 * balloon text and ticket icon, wires the buttons and builds the rows from the matching friends. A
 * row tap passes through CanAnswer, a check on the friend's answer, the category and the ticket
 * count, then opens a notice popup, a message or the confirm panel. OK and Next tell the parent's
 * FreeRideNext only after the balloon close animation ends. Panel depths and the black fade are
 * raised while a popup is up and restored when it closes.
 */
namespace Academy.Prophecy
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Academy.GameData;
	using Academy.UI;
	using Academy.Common;
	using System.Linq;

	public class ProphecyFriendList : MonoBehaviour
	{

		const string TextBankSceneName = "Prophecy";

		/// <summary>
		/// スクロールビュー
		/// </summary>
		[SerializeField] UIScrollView scroll_view_ = null;

		/// <summary>
		/// お知らせラベル
		/// </summary>
		[SerializeField] UILabel jyan_label_ = null;

		/// <summary>
		/// オブジェクト
		/// </summary>
		[SerializeField] GameObject friend_list_object_ = null;

		/// <summary>
		/// 次へボタン
		/// </summary>
		[SerializeField] ButtonTemplate next_button_ = null;

		/// <summary>
		/// グリッド
		/// </summary>
		[SerializeField] UIGrid grid_ = null;

		/// <summary>
		/// お知らせボタン(OKボタン)
		/// </summary>
		[SerializeField] ButtonTemplate friend_select_button_ = null;

		/// <summary>
		/// お知らせボタン(キャンセルボタン)
		/// </summary>
		[SerializeField] ButtonTemplate friend_cancel_button_ = null;

		/// <summary>
		/// お知らせポップ
		/// </summary>
		[SerializeField] UISprite friend_select_pop_sprite_ = null;

		/// <summary>
		/// 閉じるボタン(お知らせ:チケットが足りない場合)
		/// </summary>
		[SerializeField] ButtonTemplate friend_non_button_ = null;

		/// <summary>
		/// チケットが足りない場合のポップ
		/// </summary>
		[SerializeField] GameObject non_ticket_pop_ = null;

		/// <summary>
		/// 選択されたフレンドのパラメータ
		/// </summary>
		[SerializeField] ProphecyFriend select_friend_ = null;

		/// <summary>
		/// じゃんポップアップのデプスを変更する用
		/// </summary>
		[SerializeField] UIPanel jyan_panel_ = null;

		/// <summary>
		/// チケットが足りない場合のポップアップ内に表示するテキスト
		/// </summary>
		[SerializeField] UILabel non_ticket_pop_text_ = null;

		/// <summary>
		/// 予言画面以外からチケット増減をした場合にチケット数を増減させる
		/// </summary>
		[SerializeField] UISprite ticket_sprite_ = null;

		/// <summary>
		/// バルーン表示オブジェクト
		/// </summary>
		[SerializeField] GameObject jyan_balloon_object_ = null;

		/// <summary>
		/// フレンド一覧リスト
		/// </summary>
		[SerializeField] private ProphecyFreeRideList free_ride_list = null;

		/// <summary>
		/// フレンドリスト
		/// </summary>
		List<FriendProphecyData> friend_data_list_ = new List<FriendProphecyData>();

		/// <summary>
		/// 選択されたフレンドのデータ
		/// </summary>
		FriendProphecyData select_friend_data_ = new FriendProphecyData();

		/// <summary>
		/// フレンドのトランスフォームリスト
		/// </summary>
		List<Transform> friend_trans_list_ = new List<Transform>();

		/// <summary>
		/// フレンドのボタングリッドリスト
		/// </summary>
		List<ButtonTemplate> friend_button_list_ = new List<ButtonTemplate>();

		/// <summary>
		/// フレンドコンポーネントリスト
		/// </summary>
		List<ProphecyFriend> prophecy_friend_list_ = new List<ProphecyFriend>();

		/// <summary>
		/// 金額またはオッズがで親クラス
		/// </summary>
		ProphecyPopup prophecy_popup_ = null;

		/// <summary>
		/// 選択番号
		/// </summary>
		int select_num_ = 0;

		/// <summary>
		/// フレンドリストを表示
		/// </summary>
		/// <param name="prophecy_popup">金額またはオッズがで親クラス</param>
		/// <param name="select_num">選択番号</param>
		public void FriendListView(ProphecyPopup prophecy_popup, int select_num)
		{
			// The button handlers and list building that run later read both values, so this
			// method must run before any of them.
			prophecy_popup_ = prophecy_popup;
			select_num_ = select_num;

			// プレハブの解放
			PrefabListDespown();

			// Balloon text is picked in order. Any of the three blocking conditions CanAnswer also
			// checks gives TEXT_11, and only when none holds does the ticket count choose the text
			// and sprite. Example: list type 0, no overlap alarm, choices present and 0 tickets
			// gives TEXT_01 with ticket sprite 03.
			var prophecy_data = AppGameData.temporary.select_prophecy_data;

			//----- 吹き出し表示制御 -----
			if (prophecy_data.answer_list_type != 0)
			{
				// お知らせ:フレンド券を使わずに回答を変更する場合
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_11").text;
			}
			else if (ProphecyUtil.IsShowAlarmOverlapCnt(prophecy_data, select_num_))
			{
				// 対象回答に差し込まれたフレンドが3名未満の場合
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_11").text;
			}
			else if (!ProphecyUtil.HasAnswerChoices(prophecy_data))
			{
				// 選択候補が無い場合
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_11").text;
			}
			else if (GameSystem.user.item_data.ticket <= 0)
			{
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_01").text;
				ticket_sprite_.spriteName = "prophecytest_ticket_03";
			}
			else
			{
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_02").text;
				ticket_sprite_.spriteName = "prophecytest_ticket_02";
			}

			//----- 選択候補が表示できるか判定 -----
			bool is_able_select = this.CanAnswer();

			//----- オブジェクト表示制御 -----
			if (!is_able_select)
			{
				// The ticket icon and Next button appear only when CanAnswer passes, so a blocked
				// choice has no Next button here.
				ticket_sprite_.cachedGameObject.SetActive(false);
				next_button_.gameObject.SetActive(false);
			}
			else
			{
				ticket_sprite_.cachedGameObject.SetActive(true);
				next_button_.gameObject.SetActive(true);
			}

			//----- テキスト -----
			non_ticket_pop_text_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_POP_TEXT_01").text;

			//----- デリゲート定義 -----
			next_button_.SetDelegate(NextButton);
			friend_select_button_.SetDelegate(FriendSelectOkButton);
			friend_cancel_button_.SetDelegate(FriendSelectCancelButton);
			friend_non_button_.SetDelegate(FriendNonButton);

			// These are the resting depths; FriendSelectButton raises both to 105 for the confirm
			// panel, and Cancel and the notice close put them back to 10 and 101.
			jyan_panel_.depth = 10;
			prophecy_popup_.jyan_popup.SetBasePanelDepth(101);

			//----- フレンドリストを表示 -----
			friend_list_object_.SetActive(true);
			// Repositioning and the scroll reset run after the rows exist, so the layout uses the
			// new rows.
			CreateFriendList();
			//--- フレンド一覧をリポジション ---
			grid_.Reposition();
			scroll_view_.ResetPosition();

			//----- ロード中に画面を触れるように -----
			GameSystem.launcher.LauncherBlackActive(true);
		}

		/// <summary>
		/// フレンドリスト表示初期化
		/// </summary>
		public void FriendListViewReset()
		{
			// Each tracked row transform goes back to the pool before the lists are emptied. The
			// confirm panel is then hidden through its alpha, not by deactivating it.
			foreach (var friend_trans in this.friend_trans_list_)
			{
				GameSystem.scene_controller.PoolDespown(friend_trans);
			}
			this.friend_trans_list_.Clear();
			this.friend_button_list_.Clear();
			this.prophecy_friend_list_.Clear();

			friend_list_object_.SetActive(false);
			friend_select_pop_sprite_.alpha = 0;
		}

		/// <summary>
		/// フレンドリストを作成
		/// </summary>
		private void CreateFriendList()
		{
			// Every row gets the same choice number and the prophecy's answer list type, and a tap
			// on any row calls FriendSelectButton.
			var select_data = AppGameData.temporary.select_prophecy_data;
			GetFriendData();

			List<ProphecyFriendItem.Temp> set_data = new List<ProphecyFriendItem.Temp>();
			foreach (FriendProphecyData friend_data in this.friend_data_list_)
			{
				set_data.Add(new ProphecyFriendItem.Temp(friend_data, this.select_num_, select_data.answer_list_type));
			}

			free_ride_list.CreateList(set_data, FriendSelectButton);
		}

		/// <summary>
		/// 自分の票を、フレンド貸しする可能性があるか（有料）を判定
		/// </summary>
		private bool CanAnswer()
		{
			// Any one of three checks blocks: a list type other than 0, IsShowAlarmOverlapCnt true
			// for the stored choice, or HasAnswerChoices false. FriendSelectButton ignores taps
			// whenever this returns false.
			var select_data = AppGameData.temporary.select_prophecy_data;

			//----- 受付中以外の判定 -----
			if (select_data.answer_list_type != 0)
			{
				return false;
			}

			//----- フレンドが3名未満の判定 -----
			if (ProphecyUtil.IsShowAlarmOverlapCnt(select_data, this.select_num_))
			{
				return false;
			}

			//----- 選択候補が1つ以下の判定 -----
			if (!ProphecyUtil.HasAnswerChoices(select_data))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 「次へ」ボタン
		/// </summary>
		/// <param name="flag"></param>
		private void NextButton(int flag)
		{
			// The closing work runs after the balloon shrink ends, or at once if the balloon was
			// never opened. It passes false and null, where the OK path passes true and the stored
			// friend.
			GameSystem.button_controller.BackLayer();

			//----- 吹き出しを閉じてからコールバック -----
			CloseBalloonPopAnima(() =>
			{
				prophecy_popup_.FreeRideNext(false, null);

				//--- フレンドリスト非表示 ---
				this.friend_list_object_.SetActive(false);
				this.friend_select_pop_sprite_.alpha = 0;
			});
		}

		/// <summary>
		/// フレンドゲージをクリック
		/// </summary>
		/// <param name="friend_item"></param>
		private void FriendSelectButton(ProphecyFriendItem.Temp friend_item)
		{
			//============================================
			// 回答変更してもフレンド券使わない場合の制御
			//============================================
			if(!this.CanAnswer())
			{
				return;
			}

			//---------------------------------
			// フレンド券返却される可能あり判定
			//---------------------------------
			// 選択した回答が自分にフレンド券返却する（貸した）場合
			FriendAnswerData select_friend_answer = ProphecyUtil.GetShowFriendAnswerBySelectNum(friend_item.friend_data, this.select_num_, false);
			// When free_ride_to in the friend's shown answer equals the user's own id, only a
			// message popup appears, with a callback that resets the fade. Returning here skips
			// NextLayer, so this path opens no button layer.
			if( select_friend_answer.free_ride_to == GameSystem.user.parameter.user_id )
			{
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);
				var message = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_NOT_FREE_RIDE");
				string txt = message.text;
				GameSystem.popup_manager.SetPopup(
					0,

					new Vector2(600f, 350f),
					true,
					false,
					txt,
					null,
					null,
					null,
					true,
					300,
					(f) =>
					{
						GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, -2, 3, 0.7f, 0);
					},
					default(Color),
					default(Vector3),
					false);
				return;
			}
		
			// From here a new button layer is open; Cancel, OK and the notice close each call
			// BackLayer to leave it.
			GameSystem.button_controller.NextLayer();
			friend_select_button_.ResetLayer();
			friend_cancel_button_.ResetLayer();

			//----- 特殊予言判定 -----
			if(ProphecyUtil.IsSpecialProphecyCategory(AppGameData.temporary.select_prophecy_data))
			{
				// A special prophecy category takes priority over the ticket count and shows the
				// notice popup with TEXT_02 instead of the confirm panel.
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 105, 0.7f, 0);
				non_ticket_pop_text_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_POP_TEXT_02").text;
				non_ticket_pop_.SetActive(true);
			}
			else if (GameSystem.user.item_data.ticket >= 1)
			{
				// プレハブにフレンドの情報を投入して表示
				select_friend_.Initialize(friend_item.friend_data, select_num_);
				var data = AppGameData.temporary.select_prophecy_data;
				select_friend_.SetTitleText(data.answer_list_type);

				// Stored so the OK handler can pass this friend to FreeRideNext after the balloon
				// closes; it changes only when a confirm panel opens.
				select_friend_data_ = friend_item.friend_data;

				friend_select_pop_sprite_.alpha = 1;

				// Both depths stay at 105 while the confirm panel is open; Cancel and OK set them
				// back.
				jyan_panel_.depth = 105;
				prophecy_popup_.jyan_popup.SetBasePanelDepth(105);
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 104, 0.7f, 0);

				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_03").text;
			}
			else if (GameSystem.user.item_data.ticket <= 0)
			{
				//「チケットが足りない場合のポップ」を出す
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 105, 0.7f, 0);
				// The same notice popup as the special-category case, but with TEXT_01.
				non_ticket_pop_text_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_POP_TEXT_01").text;
				non_ticket_pop_.SetActive(true);
			}
		}

		/// <summary>
		/// 「OK」ボタン
		/// </summary>
		/// <param name="flag"></param>
		private void FriendSelectOkButton(int flag)
		{
			GameSystem.button_controller.BackLayer();

			//----- 吹き出しを閉じてからコールバック -----
			CloseBalloonPopAnima(() =>
			{
				// Runs after the balloon closes: it reports the stored friend, hides the list and
				// confirm panel, and sets the popup base to 4 rather than the 101 that Cancel
				// restores.
				prophecy_popup_.FreeRideNext(true, select_friend_data_);
				//--- フレンドリスト非表示 ---
				this.friend_list_object_.SetActive(false);
				this.friend_select_pop_sprite_.alpha = 0;

				jyan_panel_.depth = 10;
				prophecy_popup_.jyan_popup.SetBasePanelDepth(4);
				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, -2, 3, 0.7f, 0);
			});
		}

		/// <summary>
		/// 「キャンセル」ボタン
		/// </summary>
		/// <param name="flag"></param>
		private void FriendSelectCancelButton(int flag)
		{
			// Cancel keeps the list open. It hides only the confirm panel, restores depths 10 and
			// 101, and resets the balloon text from the current ticket count.
			friend_select_pop_sprite_.alpha = 0;
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, -2, 3, 0.7f, 0);

			jyan_panel_.depth = 10;
			prophecy_popup_.jyan_popup.SetBasePanelDepth(101);

			if (GameSystem.user.item_data.ticket <= 0)
			{
				// お知らせ:チケットが足りない場合
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_01").text;
			}
			else
			{
				// お知らせ:受付中
				jyan_label_.text = GameTextBank.GameTextList.GetTable(TextBankSceneName, "PROPHECY_JAN_TEXT_02").text;
			}

			GameSystem.button_controller.BackLayer();
		}

		/// <summary>
		/// 「チケットが足りない」場合のポップ：閉じる
		/// </summary>
		/// <param name="flag"></param>
		private void FriendNonButton(int flag)
		{
			non_ticket_pop_.SetActive(false);
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, -2, 3, 0.7f, 0);

			jyan_panel_.depth = 10;
			prophecy_popup_.jyan_popup.SetBasePanelDepth(101);

			GameSystem.button_controller.BackLayer();
		}

		/// <summary>
		/// フレンドを整形する
		/// 表示制御
		/// ソートを行う
		/// </summary>
		private void GetFriendData()
		{
			//--------------------------------
			// フレンド領域完全非表示判定
			//--------------------------------
			this.friend_trans_list_.Clear();
			this.friend_data_list_.Clear();
			this.friend_button_list_.Clear();
			this.prophecy_friend_list_.Clear();

			List<FriendProphecyData> friends_data = AppGameData.temporary.select_prophecy_friend_data;

			for(int i=0; i<friends_data.Count; i++)
			{
				// friend_anser_id counts from one while select_num_ counts from zero, so with
				// select_num_ 2 a friend is kept if any answer has id 3. A friend with several
				// matching answers is still added once.
				var cnt = friends_data[i].friend_answer_data.Count(da => da.friend_anser_id == this.select_num_ + 1);
				if (cnt > 0)
				{
					this.friend_data_list_.Add(friends_data[i]);
				}
			}

			// SortFriendData's result replaces this field, so the field may refer to a new list
			// after this call.
			this.friend_data_list_ = ProphecyUtil.SortFriendData(this.friend_data_list_, this.select_num_);
		}

		/// <summary>
		/// 全てのプレハブを一時オブジェクトへ移動
		/// </summary>
		private void PrefabListDespown()
		{
			for (int i = 0; i < this.friend_trans_list_.Count; i++)
			{
				GameSystem.scene_controller.PoolDespown(friend_trans_list_[i]);
			}
		}

		/// <summary>
		/// 吹き出し表示アニメ
		/// </summary>
		public void BalloonPopAnima()
		{
			// Marks the balloon open so CloseBalloonPopAnima animates it; without this flag, a
			// close runs its callback at once.
			is_open_ballon_ = true;

			// iTween.ScaleFrom animates from the given scale to the current one. Setting scale to
			// one and passing zero makes the balloon grow from nothing over 0.5 s.
			jyan_balloon_object_.transform.localScale = Vector3.one;
			jyan_balloon_object_.SetActive(true);

			Hashtable ht = new Hashtable();
			ht.Clear();
			ht.Add("islocal", true);
			ht.Add("scale", Vector3.zero);
			ht.Add("time", 0.5f);
			ht.Add("easetype", iTween.EaseType.easeOutQuint);
			iTween.ScaleFrom(jyan_balloon_object_, ht);
		}

		/// <summary>
		/// 吹き出し閉じるアニメ
		/// </summary>
		public void CloseBalloonPopAnima(Action in_end)
		{
			// The callback is stored before the open check so CloseBalloonComplete finds it on
			// both paths; a second close before the first ends replaces it.
			balloon_close_end_ = in_end;
			if (!is_open_ballon_)
			{
				CloseBalloonComplete();
				return;
			}

			is_open_ballon_ = false;

			// The reverse of the opening step: the scale is set to zero and ScaleFrom is given
			// one, so the balloon shrinks away over 0.2 s.
			jyan_balloon_object_.transform.localScale = Vector3.zero;

			Hashtable ht = new Hashtable();
			ht.Clear();
			ht.Add("islocal", true);
			ht.Add("scale", Vector3.one);
			ht.Add("time", 0.2f);
			ht.Add("easetype", iTween.EaseType.easeOutQuint);
			// iTween calls CloseBalloonComplete by name on this GameObject when the tween ends, so
			// renaming that method stops every close callback.
			ht.Add("oncomplete", "CloseBalloonComplete");
			ht.Add("oncompletetarget", this.gameObject);
			iTween.ScaleFrom(jyan_balloon_object_, ht);
		}

		/// <summary>
		/// 吹き出しを閉じたアニメ終了後
		/// </summary>
		private void CloseBalloonComplete()
		{
			// Invokes the callback stored by the latest CloseBalloonPopAnima call, if there is
			// one.
			if (balloon_close_end_ != null)
			{
				balloon_close_end_();
			}
		}

		/// <summary>
		/// 吹き出しを閉じるアニメ終了時のコールバック
		/// </summary>
		private System.Action balloon_close_end_ = null;

		/// <summary>
		/// 吹き出しを開いているか判定
		/// </summary>
		private bool is_open_ballon_ = false;
	}
}
