/*
 * Opens the amethyst purchase flow. AmethystMenuActive records the caller's end callback, panel
 * depth and sorting order, then GetBirthApi asks the server for the user's birth year and month. A
 * user with none set sees the age popup first, and finishing it opens the store; otherwise the
 * store opens at once. Closing the store runs ListCloseButton, which reports back to the caller.
 */
using Academy;
using UnityEngine;
using System.Collections;

namespace Academy.Popup
{

	public class AmethystBuyMenuPop : MonoBehaviour
	{
		[System.Serializable]
		private class AmethystListParam
		{
			public UIPanel menu_panel_;                 //メニューのパネル
		}
		[SerializeField] private AmethystListParam list_param_ = new AmethystListParam();
		[SerializeField] private Academy.Shop.AccountingAgePopup accounting_age_;


		private Academy.UI.ButtonTemplate.DelegateFlag end_delegate_;

		public void AmethystMenuActive(int panel_depth = 0, Academy.UI.ButtonTemplate.DelegateFlag end_delegate = null , int sort_order = 0){
			end_delegate_ = end_delegate;
			list_param_.menu_panel_.depth = panel_depth;
			list_param_.menu_panel_.sortingOrder = sort_order;
			StartCoroutine(GetBirthApi());
		}

		private IEnumerator  GetBirthApi(){
			API.BridgeGetBirthAPI api = new API.BridgeGetBirthAPI(this);
			GameSystem.scene_manager.ActiveLoadingIcon(true);
			GameSystem.button_controller.NextLayer();
			// Input moves to the next button layer for the length of the request and is restored
			// right after, whatever the result.
			yield return StartCoroutine(api.RequestToPost()); // リクエスト結果待ち
			GameSystem.button_controller.BackLayer();
			int error_code	= 0;
			
			// エラーコードの取得(通信エラー、データ内エラーを含む)
			if( api == null ){
				error_code	= -1;
			} else if( api.data != null ){
				error_code = api.data.code;
			} else if( api.error_data != null ){
				error_code = api.error_data.code;
			} else {
				error_code	= -1;
			}
			// Code 0 is success. -1 means neither data nor error_data came back, and that popup's
			// button retries through ErrorPopButton. Any other server code ends the flow through
			// ListCloseButton.
			if( error_code == 0 ){	// API通信成功時の動作
				GameSystem.scene_manager.ActiveLoadingIcon(false);
				if(api.data.birthYearMonth == null){
					// The age popup sits one depth above this menu, and its finish callback
					// SetBirthFinish opens the store.
					accounting_age_.SetBirthPopupActive( list_param_.menu_panel_.depth + 1, end_delegate_, SetBirthFinish, list_param_.menu_panel_.sortingOrder, false);
				}else{
					GameSystem.store_manager.Open(true, this.ListCloseButton, list_param_.menu_panel_.depth, list_param_.menu_panel_.sortingOrder, false);
				}
			} else if( error_code == -1){
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, ErrorPopButton);
			} else {		// API通信失敗時の動作
				API.ErrorCodeList.ErrorCodePopup(error_code, 100, null, this.ListCloseButton);
			}
		}



		//誕生日設定ポップアップ終了後のボタン処理
		private void SetBirthFinish(int flag)
		{
			GameSystem.store_manager.Open(true, this.ListCloseButton, list_param_.menu_panel_.depth, list_param_.menu_panel_.sortingOrder, false);
		}
		
		//通信エラーポップアップのボタン処理
		private void ErrorPopButton(int flag)
		{
			StartCoroutine(GetBirthApi());
		}

		private void ListCloseButton(int flag)
		{

			GameSystem.store_manager.Close();
			
			// end_delegate_ is cleared after it is called, so a later close does not notify the
			// caller again.
			if(end_delegate_ != null){
				end_delegate_(0);
				end_delegate_ = null;
			}
		}

	}
	
}
