/*
 * Completes an in-app amethyst purchase at buy/amethystAndroidEnd and copies the server's reply
 * into the shared game state. AES() builds the request body from the post data. On a reply with
 * code 0, OnComplete stores the sum of paid and free amethyst in the user's header data and
 * refreshes the header. When user_info is present, it also stores the new PP values and pushes
 * them to the header. oncomplete_spstudent is a separate public step: it takes a reply, records
 * the special-student state with a limit 30 days ahead, and shows a popup describing the plan.
 */
using UnityEngine;
using System;
using Academy;
namespace API
{
	/// <summary>
	/// アメジストを購入 
	/// </summary>
	public class BuyAmethyst : BaseAPIResponse {

		public BuyAmethyst()
		{}
		// 有償アメジスト
		public int amethyst = (int)-1;
		// 無償アメジスト
		public int freeAmethyst = (int)-1;
		
		/// <summary>
		/// Returns paid plus free. With both fields left at their -1 defaults the result is -2; 300
		/// paid with 20 free gives 320.
		/// </summary>
		public int GetAmethyst()
		{
			//全部の返して
			return this.amethyst+this.freeAmethyst;
		}
	}
	/// <summary>
	/// The generic arguments fix the request and reply types. The constructor points complete and
	/// error at this class's overrides.
	/// </summary>
	public class BuyAmethystEndAPI : APIBase<BuyAmethystEndAPI.PostData, BuyAmethystEnd>
	{
		//パス
		public const string RequestPoint = "buy/amethystAndroidEnd";
		// 
		#region Method

		//コンストラクタ
		public BuyAmethystEndAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint) ;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
			// エラー時のデリゲート
			this.error			= OnError			;
		
			// Both check flags are switched off for this endpoint, while BuyAmethystStartAPI
			// leaves them at the base defaults.
			isAppVerChk = false;
			isResVerChk = false;
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES();

			return this.form.data;
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			base.OnComplete(in_response);

			// Shared state changes only when a reply exists and its code is 0. Any other reply
			// leaves amethyst and PP untouched.
			if (data != null && data.code == 0) 
			{
				// Both counts are uint, and their sum is cast to int, so 100 paid plus 50 free
				// stores 150.
				Academy.GameSystem.user.header_data.user_item_.amethyst = (int)(data.amethyst + data.freeAmethyst);
				// Called after the store above so the header reads the new total.
				Academy.GameSystem.header.SetData(false);

				BuyAmethystEnd.UserInfoData user_info = data.user_info;
				// PP values stay as they were when the reply carries no user_info.
				if(user_info != null)
				{
					Academy.GameSystem.user.parameter.max_pp = (int)user_info.maxPp;
					Academy.GameSystem.user.parameter.pp = (int)user_info.pp;
					Academy.GameSystem.user.parameter.pp_recovery_time_ = (int)user_info.ppRecoveryTime;
					
					if ( Academy.GameSystem.header != null )
					{
						// Passes the freshly stored pp and recovery time together with the
						// existing one_pp_recovery_time_, which this reply does not carry.
						Academy.GameSystem.header.ApiPpDataSet(Academy.GameSystem.user.parameter.pp,
							Academy.GameSystem.user.parameter.pp_recovery_time_,
							Academy.GameSystem.user.parameter.one_pp_recovery_time_);
					}
				}
			}
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		/** 特殊生徒メッセージ設定 */
		public void oncomplete_spstudent(BuyAmethystEnd data){

			// 管理データ.
			SpecialStudent info = new SpecialStudent();

			// 利用制限設定.
			DateTime now = DateTime.Now;
			// The limit is local time 30 days ahead, written in yyyy-MM-dd HH:mm:ss form.
			now = now.AddDays(30);
			info.limit = now.ToString( "yyyy-MM-dd HH:mm:ss" );

			// 特殊生徒情報設定.
			info.flag = data.specialStudentsFlag <= 0 ? 0 : 1;
			// Any flag above 0 becomes 1, so a premium value of 2 still stores flag 1. For 0 or
			// less, the user's special-student entries are left unchanged.
			if( info.flag == 1 ){
				Academy.GameSystem.user.user_info.is_spStudent = data.specialStudentsFlag <= 0 ? false : true;
				Academy.GameSystem.user.user_info.spStudent = info;
			}
			
			// 購入完了通知.
			if( 0 < data.specialStudentsFlag ){
				
				GameTextBank.TextTable ttbl;
				
				// 通常版.
				ttbl = GameTextBank.GameTextList.GetTable( "MyRoom", "MYROOM_STUDENT_BUY_1" );
				// Flag 1 keeps the BUY_1 text and flag 2 swaps in BUY_2. Both receive the same ten
				// format arguments.
				string message = ttbl.text;
				// スペシャル.
				if( data.specialStudentsFlag == 2 ){
					ttbl = GameTextBank.GameTextList.GetTable( "MyRoom", "MYROOM_STUDENT_BUY_2" );
					message = ttbl.text;
				}
				
				// Arguments go in pairs of current value and value with the plan. Only the friend
				// and PP pairs add a bonus to a base, e.g. max_friend 50 plus 20 gives 50 and 70.
				// The other pairs pass a fixed literal and a define value as they are.
				int val_fmax = GameSystem.user.parameter.max_friend;
				int val_fmax_up = val_fmax + AppGameData.temporary.game_define_data.spstudent_friend_waku_max;
				int val_bmax = 10;
				int val_bmax_up = AppGameData.temporary.game_define_data.spstudent_battle_waku_max;
				int val_smax = 2;
				int val_smax_up = AppGameData.temporary.game_define_data.spstudent_select_waku_max;
				int val_rsets = 100;
				int val_rsets_up = AppGameData.temporary.game_define_data.spstudent_battle_right_max;
				
				int normal_val_ppmax = AppGameData.temporary.game_define_data.user_pp_max;
				int special_val_ppmax = AppGameData.temporary.game_define_data.user_pp_max + AppGameData.temporary.game_define_data.spstudent_user_pp_max;
				
				// 表示設定.
				message = String.Format( message,
				                        val_fmax,
				                        val_fmax_up,
				                        val_bmax,
				                        val_bmax_up,
				                        val_smax,
				                        val_smax_up,
				                        val_rsets,
				                        val_rsets_up,
				                        normal_val_ppmax,
				                        special_val_ppmax );
				
				// ポップアップ設定.
				int depth = 1000;
				// The black back is drawn at depth 999, one below the popup's 1000, so it sits
				// behind the popup.
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, depth - 1, 0.70f, 0);
				GameSystem.button_controller.NextLayer();
				Academy.Popup.Popup popup;
				popup = GameSystem.popup_manager.SetPopup(
					0,
					new Vector2( 600, 700 ),
					true, false,
					message,
					(index) => {
						// Undoes NextLayer and BackOn in reverse order when the popup is closed.
						GameSystem.button_controller.BackLayer();
						GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
					},
					null,
					null,
					true,
					100,
					null,
					Color.white).GetComponent<Academy.Popup.Popup>();
				
				popup.SetDepth( depth, 100 );
			}
		}


		#endregion

		/// <summary>
		/// 送信データ用クラス
		/// </summary>
		public class PostData : BaseAPIRequest
		{
			/// <summary>
			/// オーダ画面から戻ってきた返却値から取得
			/// </summary>
			public uint bridgeTransId;
			
			/// <summary>
			/// オーダ画面から戻ってきた返却値から取得
			/// </summary>
			public string purchaseData;
			
			/// <summary>
			/// オーダ画面から戻ってきた返却値から取得
			/// </summary>
			public string dataSignature;
		}
	}

	// レスポンスデータ用クラス
	public class BuyAmethystEnd : BaseAPIResponse
	{
		/// <summary>
		/// 有料
		/// </summary>
		public uint amethyst;
		
		/// <summary>
		/// 無料
		/// </summary>
		public uint freeAmethyst;
				
		/** 特殊生徒の購入フラグ：0=未購入、1=通常プラン、2=プレミアムプラン */
		public int specialStudentsFlag;
				
		/// <summary>
		/// May be null, in which case OnComplete skips the PP update.
		/// </summary>
		public UserInfoData user_info;

		public class UserInfoData
		{
			/// <summary>
			/// PP数
			/// </summary>
			public uint pp;
			/// <summary>
			/// PP最大数
			/// </summary>
			public uint maxPp;
			/// <summary>
			/// PP全回復までの秒数
			/// </summary>
			public uint ppRecoveryTime;
		}
	}
}
