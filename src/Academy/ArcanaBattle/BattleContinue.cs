/*
 * Runs the continue popup shown when a battle is lost: it fills in the label and amethyst counts,
 * wires the Yes, No and retry buttons, and reports results to the owning battle through the
 * push_cancel and continue_complete delegates. Preparation must run first, because it binds the
 * button handlers and reads the retry cost. ReSaveModeSet then decides whether the retry button is
 * shown and lays the popup out, and ContinueStart refreshes it when it opens. Yes runs
 * ContinueSync, which may call the continue API and falls back to the amethyst-shortage popup and
 * the purchase menu. The retry button runs ResaveBattleSync and then ResaveBattle against a
 * separate API, and both paths compare the shared battle_environment.after_amethyst with the
 * user's real amethyst count.
 */
using System;
using System.Collections;
using UnityEngine;
using Academy.Popup; 

namespace Academy.ArcanaBattle
{
	public class BattleContinue : BattleObjectBase 
	{
		// popup_param_
		[Serializable]
		private class PopupParam
		{
			public GameObject				continue_obj_;					//!< continueのポップアップ	
			public UILabel					popup_label_;					//!< ポップアップのラベル
			public Academy.UI.ButtonTemplate	yse_button_;					//!< ポップアップのYesボタン
			public Academy.UI.ButtonTemplate	no_button_;						//!< ポップアップのNoボタン
			public Academy.UI.ButtonTemplate	resave_button_;					//!< ポップアップの再挑戦ボタン
			public Academy.Common.SpriteNumber	total_amethyst_num_;			//.< ポップアップのコンティニュー時の所持アメジスト
			public Academy.Common.SpriteNumber	cost_amethyst_num_;				//.< ポップアップのコンティニュー時のアメジストの数
			public Academy.Common.SpriteNumber	resave_cost_amethyst_num_;		//.< ポップアップの再挑戦ボタンに表示されている数

			/// <summary>
			/// Clears each button's delegate before dropping the references, so no button can call
			/// back into the destroyed component. Each button is null-checked first; the other
			/// fields are only set to null.
			/// </summary>
			public void destroy()
			{
				if(yse_button_ != null)
				{
					yse_button_.DelegateClear();
				}
				if(no_button_ != null)
				{
					no_button_.DelegateClear();
				}
				if(resave_button_ != null)
				{
					resave_button_.DelegateClear();
				}
				continue_obj_ = null;
				popup_label_ = null;
				yse_button_ = null;
				no_button_ = null;
				resave_button_ = null;
				total_amethyst_num_ = null;
				cost_amethyst_num_ = null;
				resave_cost_amethyst_num_ = null;
			}
		};

		public PushDelegate push_continue;							//!< Continue選択時（YESでもNOでも使う）
		/// <summary>
		/// Invoked by ContinueNoButton, by ContinueStart for battle_type 2, and as the close
		/// handler of the popup shown after a successful retry. None of these calls checks it for
		/// null, so it must be assigned before the popup is used.
		/// </summary>
		public PushDelegate push_cancel;							//!< Continueキャンセル時
		/// <summary>
		/// Invoked by ContinueSync when a continue succeeds, either after API code 0 or on the
		/// local path. It is called without a null check, so it must be assigned before Yes can be
		/// pressed.
		/// </summary>
		public PushDelegate continue_complete;						//!< Continue完了時(クリア率更新などで使用）

		/// <summary>
		/// Created from amethyst_menu_prefab_ by BuyAmethyst and parented under this object; a new
		/// instance is made each time the purchase flow opens.
		/// </summary>
		private Academy.Popup.AmethystBuyMenuPop amethyst_menu;		//!< アメジスト購入時に立ち上げるUI

		[SerializeField]
		private Academy.Popup.AmethystBuyMenuPop		amethyst_menu_prefab_;			//!< アメジストメニューのプレファブ
		[SerializeField]
		private PopupParam  							popup_param_ = new PopupParam();//!< popup関係のパラメーター
		[SerializeField]
		private AndroidBackKey							android_back_key_;				//!< 端末のバックボタン押された時のスクリプト
		[SerializeField]
		private Academy.Common.BadgeNum					reserve_badge_num_;				//!< バトルコンティニューポップアップのバッジ数
		

		/// <summary>
		/// Default retry cost. Preparation replaces it with the integer parsed from text entry
		/// BATTLE_TEXT_64. The value is shown on the retry button, passed into the popup texts and
		/// compared against after_amethyst in ResaveBattleSync.
		/// </summary>
		private int BattleEndResaveCost = 100;								//!< バトル終了再挑戦できるアメジスト

		public BattleContinue() {}

		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
			PopupTextSet();

			popup_param_.no_button_.SetDelegate(ContinueNoButton);
			popup_param_.yse_button_.SetDelegate(ContinueYesButton);

			try
			{
				// For example, a text of "150" sets the cost to 150, while a non-numeric text
				// raises FormatException and the cost goes back to 100.
				BattleEndResaveCost = int.Parse(GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_64").text);
			}
			catch(System.FormatException)
			{
				BattleEndResaveCost = 100;
			}
			popup_param_.resave_button_.SetDelegate(ResaveBattleButton);

			// The retry price widget shows BattleEndResaveCost, while the continue price widget is
			// set to a fixed 100. That matches the 100 passed as the first format argument in
			// PopupTextSet and ReSaveModeSet.
			popup_param_.resave_cost_amethyst_num_.SetNum(BattleEndResaveCost);
			popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);
			popup_param_.total_amethyst_num_.SetDepth(8);

			popup_param_.cost_amethyst_num_.SetNum(100);
		}

		// デリゲートの空き場所確保
		public override void AllDelegateClear()
		{
			base.AllDelegateClear();
			// Only this class's three public delegates are cleared here; the button delegates
			// bound in Preparation are released in PopupParam.destroy.
			push_continue = null;
			push_cancel = null;
			continue_complete = null;
		}

		/// <summary>
		/// 戦闘回復可能回数バッジにそれぞれの表示数を更新する
		/// </summary>
		/// <param name="reserve_num">回復可能数</param>
		public void UpdateReserveBadgeNum(int reserve_num)
		{
			reserve_badge_num_.BadgeNumSet(reserve_num);
		}

		// 再挑戦ができないものか
		private bool CheckReSaveNotAvalable(int arcanaID)
		{
			// Returns true when the retry button must be hidden. The checks run in order and the
			// first match wins. Event and tarot battles are hidden, as are battle types Major,
			// Trans and Story. Special is allowed. In battle_mode 1 the button is hidden while
			// quest_info.cnt_now is below cnt_max and allowed once it reaches it. In all other
			// cases the arcana data decides.
			Academy.GameData.BattleType bType = (Academy.GameData.BattleType)AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;
			
			// イベントは強制NG
			if(AppGameData.temporary.arcana_battle_container.is_event_battle == true)
			{
				return true;
			}

			// タロットカード戦もNG
			if(AppGameData.temporary.arcana_battle_container.battle_environment.isTarotBattle() == true)
			{
				return true;
			}

			// major・トランスはすべてNG
			if(bType == Academy.GameData.BattleType.Major || bType == Academy.GameData.BattleType.Trans || bType == Academy.GameData.BattleType.Story)
			{
				return true;
			}

			//ガチャ戦闘だったら再挑戦可
			if(bType == Academy.GameData.BattleType.Special)
			{
				return false;
			}

			Academy.GameData.ArcanaBattleContainer bContainer = AppGameData.temporary.arcana_battle_container;
			// クエスト戦のとき
			if(bContainer.battle_environment.battle_mode == 1)
			{
				Academy.GameData.BattleQuestInfo questInfo = bContainer.battle_environment.quest_info;
				if(questInfo.cnt_now < questInfo.cnt_max)
				{
					return true;
				}
				return false;
			}

			// 以下、再挑戦不可条件（特に何もなければ再挑戦可）
			// 魔女の家族と異例アルカナと七つの大罪は強制NG（hideさせる）
			int arcanaLID = GameSystem.arcana_manager.GetArcanaData(arcanaID).suit;
			arcanaLID = GameSystem.arcana_manager.GetSuitData(arcanaLID).suit;
			if(arcanaLID >= 9)
			{
				if(GameSystem.arcana_manager.GetArcanaData(arcanaID).type != 0 
				&& GameSystem.arcana_manager.GetArcanaData(arcanaID).type != 2)
				{
					return true;
				}
			}

			// 魔女の家族エンドカード
			if(arcanaID == 614)
			{
				return true;
			}

			// 七つの大罪、異例アルカナを強制NGにする
			if(arcanaID >= 616 && arcanaID <= 618)
			{
				return true;	//!< 七つの大罪はNG
			}
			else if(arcanaID >= 619 && arcanaID <= 627)
			{
				return true;	//!< 異例アルカナはNG
			}

			// Any arcana that passes every check, for example ID 500 with a resolved suit below 9,
			// leaves the retry button visible.
			return false;
		}

		/// <summary>
		/// 再挑戦設定
		/// </summary>
		/// <param name='arcanaID'>
		/// ArcanaID
		/// </param>
		public void ReSaveModeSet(int arcanaID)
		{
			// 再挑戦禁止モード
			if(CheckReSaveNotAvalable(arcanaID) == true)
			{
				// When retry is not allowed, the retry button and its price group are hidden, the
				// Yes button is centred at x 0 and the continue price group moves to x 80. Only
				// the x values change, so y and z are kept.
				this.popup_param_.resave_button_.transform.gameObject.SetActive(false);
				this.popup_param_.resave_cost_amethyst_num_.transform.parent.gameObject.SetActive(false);

				Vector3 pos = this.popup_param_.yse_button_.transform.localPosition;
				pos.x = 0.0f;
				this.popup_param_.yse_button_.transform.localPosition = pos;

				pos = this.popup_param_.cost_amethyst_num_.transform.parent.localPosition;
				pos.x = 80.0f;
				this.popup_param_.cost_amethyst_num_.transform.parent.localPosition = pos;

				// Both branches set the same label and No-button sprite; only the layout differs.
				// battle_type 4 uses BATTLE_TEXT_FROM_GURIMOIRE with a single argument, and all
				// other types use BATTLE_TEXT_48 with 100 and BattleEndResaveCost. This replaces
				// the text written by PopupTextSet, and MakePixelPerfect resizes the button to the
				// new sprite.
				if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 4)
				{
					GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_FROM_GURIMOIRE");
					this.popup_param_.popup_label_.text = string.Format(t.text, 100);

					UISprite sprite = this.popup_param_.no_button_.GetComponent<UISprite>();
					if(sprite != null)
					{
						sprite.spriteName = "story_btlbtn_01";
						sprite.MakePixelPerfect();
					}
				}
				else
				{
					GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_48");
					this.popup_param_.popup_label_.text = string.Format(t.text, 100, BattleEndResaveCost);

					UISprite sprite = this.popup_param_.no_button_.GetComponent<UISprite>();
					if(sprite != null)
					{
						sprite.spriteName = "btl_revive_btn_01";
						sprite.MakePixelPerfect();
					}
				}
			}
			else
			{
				this.popup_param_.resave_button_.transform.gameObject.SetActive(true);
				this.popup_param_.resave_cost_amethyst_num_.transform.parent.gameObject.SetActive(true);

				// These positions are absolute, so this branch undoes any shift made by an earlier
				// call for an arcana that was not allowed a retry.
				this.popup_param_.yse_button_.transform.localPosition = new Vector3(160.0f, -160.0f, 0.0f);
				this.popup_param_.cost_amethyst_num_.transform.parent.localPosition = new Vector3(240.0f, -140.0f, 0.0f);
				if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 4)
				{
					GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_FROM_GURIMOIRE");
					this.popup_param_.popup_label_.text = string.Format(t.text, 100);

					UISprite sprite = this.popup_param_.no_button_.GetComponent<UISprite>();
					if(sprite != null)
					{
						sprite.spriteName = "story_btlbtn_01";
						sprite.MakePixelPerfect();
					}
				}
				else
				{
					GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_48");
					this.popup_param_.popup_label_.text = string.Format(t.text, 100, BattleEndResaveCost);

					UISprite sprite = this.popup_param_.no_button_.GetComponent<UISprite>();
					if(sprite != null)
					{
						sprite.spriteName = "btl_revive_btn_01";
						sprite.MakePixelPerfect();
					}
				}
			}
		}

		/// <summary>
		/// Called when the popup opens. For battle_type 2 it skips the popup and goes straight to
		/// push_cancel. Otherwise the device back key is routed to the No button's OnClick, the
		/// owned amethyst count is refreshed, and the text switches to BATTLE_TEXT_71 when
		/// major_max_turn is not -1 or the enemy id is 677.
		/// </summary>
		public void ContinueStart()
		{
			if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2)
			{
				this.push_cancel();
				return;
			}

			this.android_back_key_.SetSendMessageObject(this.popup_param_.no_button_.gameObject, "OnClick");

			popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);

			// ポップアップのセット
			int id = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
			int cnt = AppGameData.temporary.arcana_battle_container.battle_enemy.major_max_turn;

			if(cnt != -1 || id == 677)
			{
				PopupTextSet(true);
			}
		}

		// 文章セット
		private void PopupTextSet(bool IsMaxTurn = false)
		{
			// 文章
			string text;
			// Called with false from Preparation and with true from ContinueStart. Both texts get
			// the same two arguments, so with a cost of 150 the placeholders {0} and {1} become
			// 100 and 150.
			if(IsMaxTurn == false)
			{
				GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_04");
				text = string.Format(t.text, 100, BattleEndResaveCost);
			}
			else
			{
				GameTextBank.TextTable t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_71");
				text = string.Format(t.text, 100, BattleEndResaveCost);
			}

			// 文章セット
			popup_param_.popup_label_.text = text;
		}

		//　Yesボタンを押した
		private void ContinueYesButton(int flag)
		{
			AmethystCheck();
		}

		// Noボタンを押した
		private void ContinueNoButton(int flag)
		{
			this.push_cancel();
		}

		// 再挑戦ボタンを押した
		private void ResaveBattleButton(int flag)
		{
			// The checks run as a coroutine on this component. ResaveBattle itself is started on
			// battle_, either here through ResaveBattleSync or later from ResaveRetry.
			StartCoroutine(ResaveBattleSync());
		}

		// 再挑戦実行
		private IEnumerator ResaveBattle()
		{
			// Pushes a button layer for the whole request. The BackLayer call after the response
			// pops it before any result popup opens, whatever the outcome.
			GameSystem.button_controller.NextLayer();

			GameSystem.scene_manager.ActiveLoadingIcon(true);

			API.SavedBattleAllDeadAPI 	api = new API.SavedBattleAllDeadAPI(this.battle_);
			API.BattleSaveAllDeadPost	post_data = new API.BattleSaveAllDeadPost();

			post_data.id = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;

			// スキルアイテム情報をセット
			APIrequestSkillItem 	toSkillItemData = new APIrequestSkillItem();
			// The list is emptied and then replaced by what SetPostSkillItem returns for that
			// emptied list.
			post_data.skillItemData.Clear();
			post_data.skillItemData = toSkillItemData.SetPostSkillItem(post_data.skillItemData);

			api.SetPostParam(post_data);
			// Waits on battle_'s coroutine runner until the POST finishes, before api.data or
			// api.error_data is read.
			yield return battle_.StartCoroutine( api.RequestToPost() );
			GameSystem.scene_manager.ActiveLoadingIcon(false);

			// Reduces the response to one code: data.code when a response arrived, error_data.code
			// on an error, and -1 when neither is present.
			int error_code = 0;
			if(api == null) {
				error_code = -1;
			}
			else if(api.data != null) {
				error_code = api.data.code;
			}
			else if(api.error_data != null) {
				error_code = api.error_data.code;
			}
			else {
				error_code = -1;
			}

			GameSystem.button_controller.BackLayer();

			// Code 0 deletes the saved battle, updates the amethyst count and shows the follow-up
			// popup. Code 30016 is handled like an already-used retry through ResavedBattleOver.
			// Any other code opens the error popup, whose handler ResaveRetry sends the request
			// again.
			switch(error_code) {
			case 0:
			{
				ArcanaBattleResume.DeleteSave();

				//　アメジスト－１００
				if(api.data.battleSaveAllDeadResponse.amethyst >= 0)
				{
					GameSystem.user.item_data.amethyst = api.data.battleSaveAllDeadResponse.amethyst;
					AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst = api.data.battleSaveAllDeadResponse.amethyst;
				}
				// 育成確認ポップアップ
				JackManPopUp();
				break;
			}
			case 30016:
			{
				ResavedBattleOver();
				break;
			}
			default:
			{
				API.ErrorCodeList.ErrorCodePopup(	error_code, 100,
													ResaveRetry,
													null,
													100);
				break;
			}
			}
		}

		// 育成確認のポップアップ
		private void JackManPopUp()
		{
			// Hides the continue popup, dims the screen, pushes a button layer and shows
			// BATTLE_TEXT_44. Its close handler is push_cancel, so a successful retry ends on the
			// same path as pressing No.
			popup_param_.continue_obj_.SetActive(false);

			GameSystem.fade_controller.BackOn(
				Academy.UI.FadeController.BackType.kBlack,
				0, 20, 0.7f, 3);

			GameSystem.button_controller.NextLayer();

			var t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_44");
			var text = t.text;

			this.battle_.chara_popup.SetData(text, true, null, null, this.push_cancel, false, false, true, false);
			this.battle_.chara_popup.Hide(HideStates.Display);
		}

		// 再挑戦に失敗した（API叩く時に）
		private void ResaveRetry(int flag)
		{
			// Pops a layer and then goes straight to ResaveBattle, skipping the resave_battle_num
			// and amethyst checks in ResaveBattleSync.
			GameSystem.button_controller.BackLayer();
			this.battle_.StartCoroutine( this.ResaveBattle() );
		}

		// 再挑戦成功前の二重確認
		private IEnumerator ResaveBattleSync()
		{
			// Any resave_battle_num above zero shows the same popup as server code 30016, and no
			// request is sent.
			if(0 < AppGameData.temporary.arcana_battle_container.battle_environment.resave_battle_num)
			{
				ResavedBattleOver();
				yield break;
			}
			
			// ギリでアメジストが足りないときのため
			if(AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst  > GameSystem.user.item_data.amethyst)
			{
				popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);
				AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst  = GameSystem.user.item_data.amethyst;
			}

			// アメジストは足りているか
			if(AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst  < BattleEndResaveCost)
			{
				// アメジスト足りない
				GameSystem.fade_controller.BackOn(
					Academy.UI.FadeController.BackType.kBlack,
					0, 20, 0.7f, 3);

				string text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_36").text;
				GameSystem.popup_manager.SetPopup(
					(int)PopupManager.PopupID.Default, 
					new Vector2(600, 300), true, true, text,
					PushBuyAmethyst, PushCancel);
			}
			else
			{
				this.battle_.StartCoroutine( this.ResaveBattle() );
			}
		}

		// 既に現りょくは再生済みだったとき
		private void ResavedBattleOver()
		{
			// Works like JackManPopUp but closes through PushResaveBattleOver, which brings the
			// continue popup back, so the player returns to the Yes/No choice.
			popup_param_.continue_obj_.SetActive(false);

			GameSystem.fade_controller.BackOn(
				Academy.UI.FadeController.BackType.kBlack,
				0, 20, 0.7f, 3);

			GameSystem.button_controller.NextLayer();

			var t = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_60");
			var text = t.text;

			this.battle_.chara_popup.SetData(text, true, null, null, this.PushResaveBattleOver, false, false, true, false);
			this.battle_.chara_popup.Hide(HideStates.Display);
		}

		// 現りょく再生済みだったときのポップアップを閉じる
		private void PushResaveBattleOver()
		{
			// Undoes ResavedBattleOver step by step: removes the dim, hides the character popup,
			// pops the layer it pushed and shows the continue popup again.
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);

			this.battle_.chara_popup.Hide(HideStates.Hide);
			GameSystem.button_controller.BackLayer();

			popup_param_.continue_obj_.SetActive(true);
		}

		// アメジストがあるかどうか確認
		private void AmethystCheck()
		{
			StartCoroutine(ContinueSync());
		}

		public override void ActiveAllButton(bool active)
		{
			base.ActiveAllButton(active);
			// Refreshing here means that turning the buttons back on after a purchase also shows
			// the updated amethyst count.
			this.popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);
		}

		// コンティニューの続きの処理
		private IEnumerator ContinueSync()
		{
			// When after_amethyst is above the current count, the continue completes with no
			// request sent. For example, with after_amethyst 500 and 400 owned, continue_complete
			// runs and after_amethyst becomes 400. Otherwise the continue API is called with the
			// enemy id.
			if(AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst  > GameSystem.user.item_data.amethyst)
			{
				popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);
				// アメジストは持っている
				continue_complete();

				AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst = GameSystem.user.item_data.amethyst;
			}
			else
			{
				GameSystem.button_controller.NextLayer();
				API.BattleContinueAPI api = new API.BattleContinueAPI(this);
				API.BattleContinuePost post = new API.BattleContinuePost();
				post.arkanaId = AppGameData.temporary.arcana_battle_container.battle_enemy.id;
				api.SetPostParam(post);
				yield return StartCoroutine(api.RequestToPost());

				GameSystem.button_controller.BackLayer();

				// Uses the same code mapping as ResaveBattle.
				int error_code = 0;
				if(api == null) {
					error_code = -1;
				}
				else if(api.data != null) {
					error_code = api.data.code;
				}
				else if(api.error_data != null) {
					error_code = api.error_data.code;
				}
				else {
					error_code = -1;
				}

				// On success the week id and the amethyst count are taken from the response before
				// continue_complete runs.
				if(error_code == 0)
				{
					AppGameData.SetWeekId(api.data.weekId);

					GameSystem.user.item_data.amethyst = api.data.battleResponse.amethyst;
					
					popup_param_.total_amethyst_num_.SetNum(GameSystem.user.item_data.amethyst);

					continue_complete();
				}
				else if(error_code == 30000)
				{
					// Code 30000 opens the shortage popup with the option to buy amethyst. Any
					// other code shows an error popup whose handler, PushErrorEnd, runs
					// ContinueSync again from the start.
					GameSystem.fade_controller.BackOn(
						Academy.UI.FadeController.BackType.kBlack,
						0, 20, 0.7f, 3);

					string text = GameTextBank.GameTextList.GetTable("Battle", "BATTLE_TEXT_36").text;
					GameSystem.popup_manager.SetPopup(
						(int)PopupManager.PopupID.Default, 
						new Vector2(600, 300), true, true, text,
						PushBuyAmethyst, PushCancel);
				}
				else
				{
					API.ErrorCodeList.ErrorCodePopup(
						error_code,
						100,
						PushErrorEnd);
				}
			}
		}

		// コンティニュー選択時に、アメジストが足りなかったら購入選択肢を出す
		//　アメジスト足りないと出すポップアップの購入を押したらこちらが呼ばれる
		private void PushBuyAmethyst(int flag)
		{
			// Removes the dim and pushes a layer, then opens the menu 0.2 s later. Invoke looks
			// the method up by its string name, so BuyAmethyst must keep exactly that name;
			// BuyAmethyst pops the layer again.
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
			GameSystem.button_controller.NextLayer();
			this.Invoke("BuyAmethyst", 0.2f);
		}

		// アメジスト足りないと出すポップアップのキャンセルを押したとき
		private void PushCancel(int flag)
		{
			// Only removes the dim, so the continue popup stays as it was.
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
		}

		// アメジスト購入
		private void BuyAmethyst()
		{
			GameSystem.button_controller.BackLayer();

			// This component's buttons stay off while the menu is open. They come back through
			// PushAmethystBuyEnd, which the menu receives as its end callback and which the error
			// path also reaches.
			ActiveAllButton(false);
			this.amethyst_menu = GameObject.Instantiate(this.amethyst_menu_prefab_) as AmethystBuyMenuPop;
			this.amethyst_menu.transform.parent = this.transform;
			this.amethyst_menu.transform.localScale = Vector3.one;
			this.amethyst_menu.AmethystMenuActive(
				100,
				this.PushAmethystBuyEnd,
				4 );
			// BuyError becomes the store's completion handler and clears itself on its first call.
			GameSystem.store_manager.end_product_ = BuyError;
		}

		private void BuyError(string error)
		{
			// Clearing the handler first makes it run only once. A null or empty error string does
			// nothing more; any other string opens a generic error popup with code -1.
			GameSystem.store_manager.end_product_ = null;
			if(!string.IsNullOrEmpty(error))
			{
				API.ErrorCodeList.ErrorCodePopup(-1, 
				                       100,
				                       BuyErrorEnd);
			}
		}

		private void BuyErrorEnd(int flag)
		{
			StartCoroutine(WaitBuyErrorEnd());
		}

		// エラーコードから戻る選択をしたとき
		private IEnumerator WaitBuyErrorEnd()
		{
			// Yields one frame, then runs the same restore step as a finished purchase.
			yield return true;
			PushAmethystBuyEnd(0);
		}

		// ネットワークエラーではじかれたときに
		private void PushErrorEnd(int flag)
		{
			// Repeats the whole continue, including the local after_amethyst check, not just the
			// request.
			StartCoroutine(ContinueSync());
		}

		// アメジスト購入から戻ったときに呼ばれるデリゲート
		private void PushAmethystBuyEnd(int flag)
		{
			// Resets after_amethyst to the current count, so the next Yes or retry compares
			// against the amount after the purchase. It then turns the buttons back on, which also
			// refreshes the displayed count.
			AppGameData.temporary.arcana_battle_container.battle_environment.after_amethyst 
				= GameSystem.user.item_data.amethyst;
			ActiveAllButton(true);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// destroy must run while popup_param_ is still set, because it clears the button
			// delegates. The back key is unhooked from the No button before its reference is
			// dropped.
			popup_param_.destroy();
			amethyst_menu = null;
			popup_param_ = null;
			amethyst_menu_prefab_ = null;
			android_back_key_.SetSendMessageObject(null, "OnClick");
			android_back_key_ = null;
			
		}
	}
	
}
