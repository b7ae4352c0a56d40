/*
 * Drives the cosplay shop's purchase confirmation dialog. The dialog is a panel with a shop
 * character whose speech balloon shows each step's message, plus four button groups, and SetStep
 * shows only one group at a time. Init must run first: it binds the buy and equip buttons mostly
 * to the controller, and the completion and type-select buttons to this class's own handlers.
 * Release clears those bindings and drops every reference. Open darkens the screen and hides all
 * groups until SetStep picks one: step 0 asks to buy, 1 offers to change clothes, 3 asks which
 * character to dress, and 2 reports the result using the type chosen at step 3.
 */
using Academy;
using Academy.Common;
using Academy.UI;
using Academy.Shop;
using UnityEngine;


namespace Academy.SpecialEvent {
    /// <summary>
    /// コスプレショップ購入確認画面
    /// </summary>
    public class SpecialEventCosplayConfirm : MonoBehaviour {

		[SerializeField] private UIPanel root_panel_;
        [SerializeField] private ShopTeacher caitlyn_;

        [SerializeField] private ButtonManage buy_button_manager_;
		[SerializeField] private ButtonManage equip_button_manager_;
		[SerializeField] private ButtonManage complete_button_manager_;
		[SerializeField] private ButtonManage type_Select_button_manager_;


        private SpecialEventController controller_;
        private SpecialEventCosplayObject cosplay_main_obj_;

		/// <summary>
		/// Last type chosen on the type-select buttons (0, 1 or 2, from their return flags).
		/// SetStep(2) picks its message from it, and Open and Close do not reset it.
		/// </summary>
		private int select_update_avater_type_=0;

        /// <summary>
        /// 読み込み完了したかどうか
        /// </summary>
        public bool is_ready {
            // Counts as ready when the character's texture load has ended either normally or with
            // an error, so a failed load does not keep callers waiting.
            get { return caitlyn_.binder_status == SetBinderTexture.LoadStatus.End || caitlyn_.binder_status == SetBinderTexture.LoadStatus.Error; }
        }

        public bool is_open {
            get {
                // Uses activeInHierarchy, so the dialog also reads as closed while a parent object
                // is inactive.
                return root_panel_.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="main"></param>
        /// <param name="ctrl"></param>
        public void Init(SpecialEventCosplayObject main, SpecialEventController ctrl) {
            controller_	    = ctrl;
            cosplay_main_obj_ = main;

            // Buy, buy-cancel and the equip button go straight to the controller. The "don't
            // change" and completion buttons go through this class, which pops the button layer
            // before calling the controller.
            buy_button_manager_.top_button_.SetDelegate(ctrl.OnCosplayBuyCancel);
			buy_button_manager_.bottom_button_.SetDelegate(ctrl.OnCosplayBuyDecision);

			equip_button_manager_.top_button_.SetDelegate(OnCosplayNonUpdateAvater);
			equip_button_manager_.bottom_button_.SetDelegate(ctrl.OnCosplayUpdateAvaterSelect);

			complete_button_manager_.top_button_.SetDelegate(OnCompleteCosplayUpdate);

			// All three type-select buttons share one handler and are told apart only by the
			// return flags set below: 0 top, 1 bottom, 2 extra.
			type_Select_button_manager_.top_button_.SetDelegate(OnCosplayUpdateAvater);
			type_Select_button_manager_.bottom_button_.SetDelegate(OnCosplayUpdateAvater);
			type_Select_button_manager_.ext_button_.SetDelegate(OnCosplayUpdateAvater);

			type_Select_button_manager_.top_button_.return_flag = 0;
			type_Select_button_manager_.bottom_button_.return_flag = 1;
			type_Select_button_manager_.ext_button_.return_flag = 2;
		}

        /// <summary>
        /// 解放
        /// </summary>
        public void Release() {
            buy_button_manager_.top_button_.DelegateClear();
            buy_button_manager_.bottom_button_.DelegateClear();
            equip_button_manager_.top_button_.DelegateClear();
            equip_button_manager_.bottom_button_.DelegateClear();
            complete_button_manager_.top_button_.DelegateClear();
            type_Select_button_manager_.top_button_.DelegateClear();
            type_Select_button_manager_.bottom_button_.DelegateClear();
            type_Select_button_manager_.ext_button_.DelegateClear();

            root_panel_ = null;
            caitlyn_ = null;
            buy_button_manager_ = null;
            equip_button_manager_ = null;
            complete_button_manager_ = null;
            type_Select_button_manager_ = null;

            controller_ = null;
            cosplay_main_obj_ = null;
        }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        public void Open() { 
            if(!is_open) { 
			    // Black backdrop placed one depth below the panel, so it sits behind the dialog
			    // rather than over it.
			    GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack
			        , 0
			        , root_panel_.depth - 1
			        , 0.7f
			        , 0);
                root_panel_.gameObject.SetActive(true);
                buy_button_manager_.root_.SetActive(false);
				equip_button_manager_.root_.SetActive(false);
				complete_button_manager_.root_.SetActive(false);
				type_Select_button_manager_.root_.SetActive(false);

                // No back-key target is set until SetStep chooses a step.
                cosplay_main_obj_.SetAndroidBackKey(null);
            }
        }

        /// <summary>
        /// ダイアログ非表示
        /// </summary>
        public void Close() {
            if(is_open) { 
                root_panel_.gameObject.SetActive(false);
                buy_button_manager_.root_.SetActive(false);
				equip_button_manager_.root_.SetActive(false);
				complete_button_manager_.root_.SetActive(false);
				type_Select_button_manager_.root_.SetActive(false);
                // Clears the back-key target so it no longer points at a button in the hidden
                // dialog.
                cosplay_main_obj_.SetAndroidBackKey(null);
            }
        }
        
        /// <summary>
        /// ステップを変更
        /// </summary>
        /// <param name="index"></param>
        public void SetStep(int index) {
            string text = string.Empty;
            // Each step turns on only its own button group and points the back key at that group's
            // top button. Step 3 sets no back key, so a type has to be chosen with a button. An
            // index outside 0 to 3 changes no group and opens the balloon with an empty string.
            switch (index) {
			case 0:
				buy_button_manager_.root_.SetActive (true);
				equip_button_manager_.root_.SetActive (false);
				complete_button_manager_.root_.SetActive (false);
				type_Select_button_manager_.root_.SetActive (false);
                cosplay_main_obj_.SetAndroidBackKey(buy_button_manager_.top_button_);
				// The event text is a format string whose argument is the item's ticket price with
				// thousands separators; for example, 1200 becomes "1,200".
				text = string.Format (controller_.GetEventTextBack("EVENT_COSPLAY_CONFIRM"), cosplay_main_obj_.select_shop_item.buyTicket.ToString("#,0"));
                break;
			case 1:
				buy_button_manager_.root_.SetActive (false);
				equip_button_manager_.root_.SetActive (true);
				complete_button_manager_.root_.SetActive (false);
				type_Select_button_manager_.root_.SetActive (false);
				cosplay_main_obj_.SetAndroidBackKey(equip_button_manager_.top_button_);
				text = GameTextBank.GameTextList.GetTable("Shop", "SHOP_CAITLYN_TEXT_01").text;
                break;
			case 2:
				buy_button_manager_.root_.SetActive (false);
				equip_button_manager_.root_.SetActive (false);
				complete_button_manager_.root_.SetActive (true);
				type_Select_button_manager_.root_.SetActive (false);
				cosplay_main_obj_.SetAndroidBackKey(complete_button_manager_.top_button_);
				// The result message depends on which type-select button was pressed. Any other
				// stored value leaves the text empty.
				switch (select_update_avater_type_) {
				case 0:
					text = GameTextBank.GameTextList.GetTable ("Shop", "SHOP_CAITLYN_TEXT_14").text;
					break;
				case 1:
					text = GameTextBank.GameTextList.GetTable ("Shop", "SHOP_CAITLYN_TEXT_15").text;
					break;
				case 2:
					text = GameTextBank.GameTextList.GetTable ("Shop", "SHOP_CAITLYN_TEXT_03").text;
					break;
				}
				break;
			case 3:
				buy_button_manager_.root_.SetActive (false);
				equip_button_manager_.root_.SetActive (false);
				complete_button_manager_.root_.SetActive (false);
				type_Select_button_manager_.root_.SetActive (true);
				cosplay_main_obj_.SetAndroidBackKey(null);
				text = GameTextBank.GameTextList.GetTable ("Shop", "SHOP_CAITLYN_TEXT_13").text;

				break;
			}
			OpenShopBalloonText(text);
        }

        /// <summary>
        /// キャイティンさんのアニメ再生
        /// </summary>
        /// <param name="index"></param>
        public void StartCaitlynAnimation(int index, System.Action in_end = null) {
            // The callback is wrapped so callers may pass no in_end at all.
            caitlyn_.StartAnimation(index, () => {
				if(in_end != null) {
					in_end();
				}
			});
        }

        /// <summary>
        /// キャティーンの台詞の出力
		/// [Warning]今回は小さくバルーンが内蔵されているので、サイズは固定値になってる
        /// </summary>
        /// <param name="message"></param>
        public void OpenShopBalloonText(string message, System.Action in_end = null) { 
			caitlyn_.speech_balloon.Open (message, 500, 150, in_end);
		}

        /// <summary>
        /// バルーンを閉じる
        /// </summary>
        public void CloseShopBalloon() {
            caitlyn_.speech_balloon.Close();
        }

		/// <summary>
        /// 衣装入手報告ウインドウで「着替えない」を押す処理
		/// </summary>
		public void OnCosplayNonUpdateAvater(int type) {
			// Pops the button layer, then returns the controller to the shop list;
			// OnCompleteCosplayUpdate does the same two steps.
			GameSystem.button_controller.BackLayer();
			controller_.OnBackToCosplayShopListState(type);
		}

		/// <summary>
        /// 衣装入手報告ウインドウで着替えるキャラを決める処理
		/// </summary>
		public void OnCosplayUpdateAvater(int type) {
			// Stored before the controller call so that a later SetStep(2) shows the message for
			// this type.
			select_update_avater_type_ = type;
			controller_.OnCosplayUpdateAvater (type);
		}

		/// <summary>
		/// 衣装へ着替えたことを告げる処理
		/// </summary>
        public void OnCompleteCosplayUpdate(int type) {
			GameSystem.button_controller.BackLayer();
			controller_.OnBackToCosplayShopListState(type);
        }

		/// <summary>
		/// One group of up to three buttons under a root object. The buy and equip groups bind top
		/// and bottom, the completion group only top, and the type-select group all three.
		/// </summary>
		[System.Serializable]
		class ButtonManage {
			public GameObject root_;
			public DecisionButton top_button_;
			public DecisionButton bottom_button_;
			public DecisionButton ext_button_;
		}
    }
}
