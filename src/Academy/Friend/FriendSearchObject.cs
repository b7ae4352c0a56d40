/*
 * Runs the friend-search panel: it shows the player's own friend ID in 3-3-4 comma groups, reads a
 * 10-digit ID from a number-pad keyboard, and fills a result window from search data. Preparation
 * must run first, because it stores the window taken from the controller, which Hide and
 * StartSearchFriendWindow then use. StartKeyBoard opens the keyboard and KeyBoardResult checks its
 * text, either showing it grouped or opening an error popup. StartSearchFriendWindow stores the
 * search data, fills the window's labels and starts a scale animation. When that animation ends,
 * ScaleAnimationEnd reads the stored data to turn on the window's buttons and load the friend's
 * bust-up image.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Common;
using Academy.UI;
using Academy.Friend;
using LitJson;

namespace Academy.Friend 
{
	public class FriendSearchObject : FriendObjectBase
	{
		[SerializeField]
		private UILabel						input_friend_id_label_ = null;			// 入力したフレンドID
		[SerializeField]
		private UILabel						user_friend_id_label_ = null;			// 自身のフレンドID
		[SerializeField]
		private DecisionButton				input_area_button_ = null;				// 入力エリア
		[SerializeField]
		private DecisionButton				search_button_ = null;					// 検索ボタン
		[SerializeField]
		private DecisionButton				copy_button_ = null;					// コピーボタン
		[SerializeField]
		private InputKeyBoard				input_keyboard_ = null;					// 入力キーボード
		[SerializeField]
		private string						debug_friend_id_ = string.Empty;		// デバック用フレンドID
		[SerializeField]
		private SNSButton					twitter_button_ = null;
		[SerializeField]
		private SNSButton					face_book_button_ = null;
		[SerializeField]
		private SNSButton					line_button_ = null;
		[SerializeField]
		private AndroidBackKey				android_back_key_ = null;				// Androidの戻るボタン
		[SerializeField]
		private UI.DecisionButton			partner_system_banner_button_;			// パートナーシステムバナーボタン
		
		/// <summary>
		/// Stays null until Preparation runs; Hide, StartSearchFriendWindow and ScaleAnimationEnd
		/// dereference it.
		/// </summary>
		private FriendSearchWindow			friend_search_window_ = null;
		/// <summary>
		/// Set by StartSearchFriendWindow and read again in ScaleAnimationEnd once the open
		/// animation has finished.
		/// </summary>
		private API.FriendSearchData		friend_search_data_ = null;
		/// <summary>
		/// Holds the bust-up loading coroutine started in ScaleAnimationEnd.
		/// </summary>
		private IEnumerator					enumerator_icon_ = null;

		public UILabel input_friend_id_label{get{return input_friend_id_label_;}}
		public UILabel user_friend_id_label{get{return user_friend_id_label_;}}
		public DecisionButton input_area_button{get{return input_area_button_;}}
		public DecisionButton search_button{get{return search_button_;}}
		public DecisionButton copy_button{get{return copy_button_;}}
		public FriendSearchWindow friend_search_window{get{return friend_search_window_;}}
		public API.FriendSearchData friend_search_data{get{return friend_search_data_;}}
		public DecisionButton partner_system_banner_button{  get { return partner_system_banner_button_; } }




		public override void Preparation( FriendController in_controller )
		{
			base.Preparation(in_controller);

			// フレンドID
			{
				// Substring needs at least 10 characters or it throws ArgumentOutOfRangeException,
				// and any characters past the tenth are dropped; for example "1234567890" becomes
				// "123,456,7890".
				string friend_id = string.Copy(GameSystem.user.parameter.friendId);
				string friend_id_str = string.Empty;
				friend_id_str = friend_id_str + friend_id.Substring(0,3) + ",";
				friend_id_str = friend_id_str + friend_id.Substring(3,3) + ",";
				friend_id_str = friend_id_str + friend_id.Substring(6,4);
				user_friend_id_label_.text = friend_id_str;
			}

			
			// Must be stored here before Hide or StartSearchFriendWindow is called.
			friend_search_window_ = in_controller.friend_search_window;
			// SNSのボタンに表示するテキスト
			{
				string name = GameSystem.user.parameter.user_name;

				string friend_id = GameSystem.user.parameter.friendId;

				// Each SNS text is a format string filled with the user name and the raw friend
				// ID, without the comma grouping used for the label.
				twitter_button_.SetText( string.Format( GameTextBank.GameTextList.GetTable("Twitter","TW_FRIENDROOM").text, name, friend_id ) );

				
				{
					// Only logs the Facebook text; the table is looked up again below for the
					// button.
					GameTextBank.TextTable fb = GameTextBank.GameTextList.GetTable("Facebook","FB_FRIENDROOM");
					Debug.Log( fb.text );
				}

				face_book_button_.SetText( string.Format( GameTextBank.GameTextList.GetTable("Facebook","FB_FRIENDROOM").text, name, friend_id ) );

				line_button_.SetText( string.Format( GameTextBank.GameTextList.GetTable("LINE","LINE_FRIENDROOM").text, name, friend_id ) );
				
				// Resizes the banner sprite to the pixel size of its image.
				partner_system_banner_button_.ui_sprite.MakePixelPerfect();
			}

		}


		/// <summary>
		/// 画面構成をヒデにしたり、表示をさせたり
		/// </summary>
		/// <param name="hide_status">Hide:非表示、Display:表示</param>
		public override void Hide(HideStates hide_status)
		{
			base.Hide(hide_status);
			// HideStates values other than Display and Hide leave the buttons as they are, but the
			// position is still reset below.
			switch(hide_status)
			{
				case HideStates.Display:
					input_area_button_.gameObject.SetActive(true);
					search_button_.gameObject.SetActive(true);
					copy_button_.gameObject.SetActive(true);
					// Pressing the Android back key sends OnClick to the result window's no
					// button; in the Hide case the target is cleared so the key does nothing.
					android_back_key_.SetSendMessageObject(friend_search_window_.no_button.gameObject, "OnClick");
					break;
				case HideStates.Hide:
					input_area_button_.gameObject.SetActive(false);
					search_button_.gameObject.SetActive(false);
					copy_button_.gameObject.SetActive(false);
					android_back_key_.SetSendMessageObject(null, "OnClick");
					break;
			}	
			transform.localPosition = Vector3.zero;
		}
		public void StartKeyBoard()
		{
			// Fades to a fully transparent color, and NextLayer raises the button layer;
			// KeyBoardResult undoes both with FadeOff and BackLayer.
			GameSystem.fade_controller.FadeOn(0, 0.5f, new Color(0,0,0,0) );
			GameSystem.button_controller.NextLayer();

			// 入力ウィンドウを起こす
			string is_text = string.Empty;
			if(input_friend_id_label_.text != string.Empty)
			{
				// Strips the display commas so the keyboard starts with bare digits, e.g.
				// "123,456,7890" becomes "1234567890".
				is_text = input_friend_id_label_.text.Replace(",",string.Empty);
			}
			InputKeyBoard.InputKeyBoardData input_data = new InputKeyBoard.InputKeyBoardData();
			input_data.keyboard_type_ = TouchScreenKeyboardType.NumberPad;
			input_data.messge_text_ = is_text;
			input_data.autocorrection_ = false;
			input_data.multiline_ = false;
			// KeyBoardResult is called with the entered text when the keyboard closes.
			input_keyboard_.InputStart(input_data,KeyBoardResult);
		}


		public void StartSearchFriendWindow( API.FriendSearchData in_data )
		{
			GameTextBank.TextTable text_table;

			// Raises the button layer before the window opens; ScaleAnimationEnd later calls
			// ResetLayer on the window's own buttons.
			GameSystem.button_controller.NextLayer();
			friend_search_data_ = in_data;
			friend_search_window_.name_label.text = friend_search_data_.name;
			Common.Utility.SetTextAndColor( friend_search_window_.main_degree_label, friend_search_data_.friendInfo.degreeName, Color.white, false );

			// Only a placeholder: after the class block this label is cleared and set to the
			// relative time since last login.
			friend_search_window_.last_login_label.text = friend_search_data_.lastLoginDate;

			uint level = friend_search_data_.level;
			friend_search_window_.level_sprite_number.SetNum( (int)level );
            string work;            
            {
                text_table = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_PERIODRANK_TITLE");
                work = text_table.text;
            }
            friend_search_window_.period_title_label.text = work;
			// リーグ順位があるので、それを表示
			
            {
                text_table = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_PERIODRANK");
                work = text_table.text;
            }
			// A rank of zero or below shows "-" instead of a number; e.g. period_rank 0 gives the
			// text formatted with "-".
			if(in_data.ranking.period_rank <= 0)
			{
				work = string.Format( work , "-" );
			}
			else
			{
				work = string.Format( work , in_data.ranking.period_rank );
			}
			friend_search_window_.period_label.text = work;


			
			{
                text_table = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_RANK_TITLE");
                work = text_table.text;
            }
            friend_search_window_.rank_title_label.text = work;
			// 順位があるので、それを表示
			{
                text_table = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_RANK");
                work = text_table.text;
            }
			// Same rule as the period rank: zero or negative is shown as "-".
			if(in_data.ranking.rank <= 0)
			{
				work = string.Format( work , "-" );
			}
			else
			{
			work = string.Format( work , in_data.ranking.rank );
			}
			friend_search_window_.rank_label.text = work;


			// 点数があるので、それを表示
			{
                text_table = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_POINT_TITLE");
                work = text_table.text;
            }
            friend_search_window_.point_title_label.text = work;


			{
                text_table = GameTextBank.GameTextList.GetTable("Friend", "RANKINFO_POINT");
                work = text_table.text;
            }
			// Points are always formatted as given, with no check for zero.
			work = string.Format( work , in_data.ranking.point );
			friend_search_window_.point_label.text = work;




			// Starts on page 0; the switch button enabled in ScaleAnimationEnd calls
			// DataSwitch(-1).
			friend_search_window_.DataSwitch(0);
			// The frame index is classRankId minus one as two digits and the color is three
			// digits; classRankId 3 and colorId 7 give "classroom_classcolor_frame_02" and
			// "classcolor_007".
			friend_search_window_.class_icon_spr.spriteName = "classroom_classcolor_frame_" + (in_data.friendInfo.classRankId -1).ToString("D2");
			friend_search_window_.class_color_spr.spriteName = "classcolor_" + in_data.friendInfo.colorId.ToString("D3");
			friend_search_window_.class_color_spr.MakePixelPerfect(); 

			{
				string print = string.Empty;
                {
                    // The CLASSID_OTHER text is the default and is replaced by CLASSID_SAME only
                    // when class ID, class rank and color all match the player's.
                    text_table = GameTextBank.GameTextList.GetTable("Friend", "CLASSID_OTHER");
                    print = text_table.text;
                }
                // 表示しているフレンドのクラスIDと、持っているのクラスIDの差で文章を変えなければならない。
				if( GameSystem.user.parameter.class_id == in_data.friendInfo.classId &&
					GameSystem.user.parameter.class_rankId == in_data.friendInfo.classRankId &&
					GameSystem.user.parameter.class_colorId == in_data.friendInfo.colorId )
					{
                        {
                            text_table = GameTextBank.GameTextList.GetTable("Friend", "CLASSID_SAME");
                            print = text_table.text;
                        }
				}

				print = string.Format( print , in_data.friendInfo.classId );
				friend_search_window_.class_id_label.text = print;


				// Both sprites stay hidden while the window scales open; ScaleAnimationEnd shows
				// them again.
				friend_search_window_.class_icon_spr.gameObject.SetActive(false);
				friend_search_window_.class_color_spr.gameObject.SetActive(false);

				

				// 最終ログイン情報
				DateTime dt=System.DateTime.ParseExact(friend_search_data_.lastLoginDate, "yyyy-MM-dd HH:mm:ss",null);

				// The date was parsed with the exact "yyyy-MM-dd HH:mm:ss" format (ParseExact
				// throws on anything else), and this is the elapsed time in seconds; e.g. 90061
				// splits into day 1, hour 1, min 1.
				UInt32 timedate = (UInt32)Academy.Common.TimeUtility.Now() - (UInt32)Academy.Common.TimeUtility.FromDateTime(dt);

				int day = (int)timedate/(3600*24);
				int hour = (int)((timedate%(3600*24))/3600);
				int min = (int)(((timedate%(3600*24))%3600)/60);
				// Cleared so the minute or hour branch appends to an empty label.
				friend_search_window_.last_login_label.text = string.Empty;
				// Only the largest non-zero unit is shown: days first, then hours, then minutes.
				if(day > 0)
				{
                    // 日前
                    {
                        text_table = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_17");
                        friend_search_window_.last_login_label.text = day + text_table.text;
                    }
                    
				}
				else
				{
					if(hour > 0)
					{
                        // 時間前
                        {
                            text_table = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_18");
                            friend_search_window_.last_login_label.text = friend_search_window_.last_login_label.text + hour + text_table.text;
                        }
					}
					else
					{
						if(min >= 0)
						{
                            // 分前
                            {
                                text_table = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_19");
                                friend_search_window_.last_login_label.text = friend_search_window_.last_login_label.text + min + text_table.text;
                            }
						}
					}
				}

                {
                    text_table = GameTextBank.GameTextList.GetTable("Friend", "INFO_LAST_LOGINT_TITLE");
                    work = text_table.text;
                }
                friend_search_window_.last_login_title_label.text = work;

                // 戦績系		
                //  戦績
                {
                    text_table = GameTextBank.GameTextList.GetTable("Friend", "INFO_HIT_RATE_TITLE");
                    work = text_table.text;
                }
                friend_search_window_.all_hit_title_label.text = work;
                // A zero in either count shows "0.00%" directly, which also avoids dividing by
                // zero.
                if (friend_search_data_.friendInfo.totalPrediction == 0 || friend_search_data_.friendInfo.hittimes == 0)
                {
                    friend_search_window_.all_hit_label.text = "0.00%";
                }
                else
                {
					// E.g. 3 hits out of 8 predictions gives 37.5, which is cut to two decimals by
					// ToRoundDown and shown as "37.50%".
					float hit_float = (float)friend_search_data_.friendInfo.hittimes/(float)friend_search_data_.friendInfo.totalPrediction * 100.0f;
					friend_search_window_.all_hit_label.text = Utility.ToRoundDown( hit_float , 2 ).ToString( "0.00" )+"%";

				}


				// 処理は終わった上で、演出を促す
				friend_search_window_.scale_animation.PlayScaleAimation(1,ScaleAnimationEnd);


			}
		}

		/// <summary>
		/// Scales the window back to 0 and calls in_end when that animation finishes.
		/// </summary>
		public void CloaseSearchWindow( System.Action in_end )
		{
			friend_search_window_.scale_animation.PlayScaleAimation(0,in_end);
		}

		/// <summary>
		/// The three SNS buttons are always shown or hidden together.
		/// </summary>
		public void ActiveSNSButton( bool in_active )
		{
			twitter_button_.gameObject.SetActive(in_active);
			line_button_.gameObject.SetActive(in_active);
			face_book_button_.gameObject.SetActive(in_active);
		}


		/// <summary>
		/// Callback given to the opening scale animation in StartSearchFriendWindow, so it relies
		/// on friend_search_data_ having been set there.
		/// </summary>
		private void ScaleAnimationEnd()
		{
			// 情報表示演出終了時
			friend_search_window_.class_icon_spr.gameObject.SetActive(true);
			friend_search_window_.class_color_spr.gameObject.SetActive(true);

			// ボタン関連をActive
			friend_search_window_.switch_button.DelegateClear();
			// The collider is enabled so the switch button can take taps, and its delegate ignores
			// the flag it receives.
			friend_search_window_.switch_button.gameObject.GetComponent<BoxCollider>().enabled = true;
			friend_search_window_.switch_button.SetDelegate( delegate(int flag)
			{
				friend_search_window_.DataSwitch(-1);
			});

			// Resets the layer of the three window buttons so they respond above the layer raised
			// in StartSearchFriendWindow.
			friend_search_window_.switch_button.ResetLayer();
			friend_search_window_.yes_button.ResetLayer();
			friend_search_window_.no_button.ResetLayer();

			// Empty icon data is substituted when the search result has no friend icon, so
			// SetBustup always gets an object.
			if( friend_search_data_.friend == null )
			{
				friend_search_data_.friend = new API.FriendInfoIconData();
			}

			// bustup 的な奴が初回は正しく表示されないので、
			friend_search_window_.bustup.LoadingTex(-15.0f); // テクスチャだけを差し替える
			// The coroutine is kept in enumerator_icon_ and runs on this component.
			enumerator_icon_ = friend_search_window_.bustup.SetBustup(friend_search_data_.friend);
			StartCoroutine( enumerator_icon_ );
		}



		/// <summary>
		/// The fade and button layer opened in StartKeyBoard are undone first, even when input was
		/// cancelled.
		/// </summary>
		private void KeyBoardResult(string in_result_text)
		{
			GameSystem.fade_controller.FadeOff();
			GameSystem.button_controller.BackLayer();
			// On cancel the previously entered ID stays on the label unchanged.
			if( input_keyboard_.is_cancel == true )return;


			
			// 入力
			if( in_result_text.Length == 10 )
			{
				// 10文字なら正しい値	
				string friend_id_str = string.Empty;
				// Exactly ten characters are grouped 3-3-4, e.g. "9876543210" becomes
				// "987,654,3210".
				friend_id_str = friend_id_str + in_result_text.Substring(0,3) + ",";
				friend_id_str = friend_id_str + in_result_text.Substring(3,3) + ",";
				friend_id_str = friend_id_str + in_result_text.Substring(6,4);
				input_friend_id_label_.text = friend_id_str;
			}
			else
			{
				// 10文字以外なら文字数エラー
				input_friend_id_label_.text = string.Empty;
				string msg_str = string.Empty;
				// More than ten characters shows FRIEND_TEXT_04; fewer, including empty input,
				// shows FRIEND_TEXT_05. In both cases the label has been cleared.
				if(in_result_text.Length > 10)
				{
                    GameTextBank.TextTable text_table = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_04");
                    msg_str = text_table.text;
				}
				else
				{
                    GameTextBank.TextTable text_table = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_05");
                    msg_str = text_table.text;
				}
				// フェードのみポップアップ
				GameSystem.fade_controller.FadeOn(0,0.5f,new Color(0,0,0,0));
				// The popup's close callback is CloseSerchErroPopup, which removes the transparent
				// fade started just above.
				GameSystem.popup_manager.SetPopup(0, new Vector2(500.0f,400.0f),true, false, msg_str,null,null,null,true, 100, CloseSerchErroPopup);
			}
		}
		private void CloseSerchErroPopup(int in_flag)
		{
			GameSystem.fade_controller.FadeOff();
		}
	}

}
