/*
 * Drives the class room's SNS panel: a scrolling time line of text, share buttons for three
 * services and a chat counter. Preparation wires the introduction button to PushButton and
 * PushRelease, which forward to the push_press and push_release delegates set by the owner, and
 * hooks an optional DebugChat scene button. SetSnsText fills the share texts from text-bank format
 * strings; SetTweetData passes colored "name:text" lines to the time line through SetTextList,
 * while SetBoardData updates the chat count and passes formatted board posts through AddTextList.
 * The debug chat path dims the screen, waits briefly and opens a chat popup, and closing it
 * removes the backdrop and re-enables the member list collider.
 */
using UnityEngine;

namespace Academy.ClassRoom
{
	/// @class ClassSNS
	/// @brief SNS欄の画面クラス.
	public class ClassSNS : ClassRoomObjectBase
	{
		//============================================================//
		// SerializeField			                                  //
		//============================================================//
		[SerializeField]
		private Academy.UI.TimeLineScroll		time_line_;
		[SerializeField]
		private UIPanel							main_panel_;
		[SerializeField]
		private UIPanel							time_line_panel_;
		[SerializeField]
		private UIPanel							button_panel_;
		[SerializeField]
		private Academy.UI.ButtonTemplate		introduction_button_;
		[SerializeField]
		private SNSButton						twiter_button_;
		[SerializeField]
		private SNSButton						facebook_button_;
		[SerializeField]
		private SNSButton						line_button_;
		[SerializeField]
		private ChatCount			            chat_count_;

		//============================================================//
		// プロパティ			                                        //
		//============================================================//
		public ClassRoomObjectBase.PushDelegate	push_press		{ get; set; }
		public ClassRoomObjectBase.PushDelegate	push_release	{ get; set; }
		public Academy.UI.TimeLineScroll		time_line		{ get { return time_line_; } }

		/// @brief 初期化.
		/// @param  (in_controller)  ClassRoomController
		public override void Preparation( ClassRoomController in_controller )
		{
			base.Preparation( in_controller );

			// Sets the time line's color tag to black before any data arrives; SetTweetData later
			// switches it to the tweet color.
			time_line_.SetCollar( "[000000]" );

			this.introduction_button_.SetPressDelegate( PushButton );
			this.introduction_button_.SetReleaseDelegate( PushRelease );
			this.DebugChat();
		}

		/// @brief SNSコメント設定.
		/// @param  (in_graduating) 入校日数
		/// @param	(in_class_id) 
		public void SetSnsText( int in_graduating, int in_class_id )
		{
			// Each format string receives the entry day count as {0} and the class id as {1}; all
			// three services get the same two values.
			twiter_button_.SetText( string.Format( GameTextBank.GameTextList.GetTable( "Twitter", "TW_CLASS_ROOM" ).text, in_graduating, in_class_id ) );
			facebook_button_.SetText( string.Format( GameTextBank.GameTextList.GetTable( "Facebook", "FB_CLASS_ROOM" ).text, in_graduating, in_class_id ) );
			line_button_.SetText( string.Format( GameTextBank.GameTextList.GetTable( "LINE", "LINE_CLASS_ROOM" ).text, in_graduating, in_class_id ) );
		}

		/// @brief つぶやき欄表示処理.
		/// @param  (in_tweet_data) つぶやき欄用データ
		public void SetTweetData( API.ClassTweetData in_tweet_data )
		{
			// Null data or a null tweet list leaves the time line untouched.
			if( in_tweet_data == null
			|| in_tweet_data.tweets == null )
			{
				return;
			}

			var list = new System.Collections.Generic.List<string>();
			foreach( var data in in_tweet_data.tweets )
			{
				// Each tweet becomes one line, "name:text", wrapped in the [3d8cc8] color tag and
				// closed by [-].
				list.Add( "[3d8cc8]" + data.name + ":" + data.text + "[-]" );
			}

			this.time_line.SetCollar( "[3d8cc8]" );
			this.time_line.SetOverflow( UILabel.Overflow.ShrinkContent );
			time_line_.SetTextList( list );
		}

		/// @brief つぶやき欄表示処理.
		/// @param  (in_data) 掲示板データ
		/// @param	(classId) クラスID
		/// @param	(period) 期間
		public void SetBoardData( API.ClassBoardResponse in_data, int classId, int period )
		{
			if( in_data == null )
			{
				return;
			}

			// The count is updated even when classBoard is null, because only in_data is checked
			// before this line.
			chat_count_.SetCount( in_data.totalCount, false );

			if( in_data.classBoard == null )
			{
				return;
			}

			var list = new System.Collections.Generic.List<string>();

			var formatText = string.Empty;
			GameTextBank.GameTextList.GetText( "ClassRoom", "CLASS_BOARD_TEXT_FORMAT", ref formatText );

			foreach( var each_data in in_data.classBoard )
			{
				// With no format text each post shows only its content in black; otherwise the
				// placeholders {0} to {4} receive period, class id, in_data.rank, the poster's
				// user name and the content.
				if( string.IsNullOrEmpty( formatText ) )
				{
					list.Add( "[000000]" + each_data.content + "[-]" );
				}
				else
				{
					list.Add( string.Format( formatText, period, classId, in_data.rank, each_data.userName, each_data.content ) );
				}
			}
			time_line_.AddTextList( list );
		}

		private void PushButton()
		{
			// The null checks let the button be pressed before the owner assigns a delegate.
			if( push_press != null )
			{
				push_press();
			}
		}

		private void PushRelease()
		{
			if( push_release != null )
			{
				push_release();
			}
		}

		/// @brief チャットポップアップ表示ボタン処理.
		/// @param  (flag)  戻り値
		/// @note	在校生通話連打デバッグ用
		private void DebugChatPopup( int flag )
		{
			// Raises the button layer; the non-tutorial path lowers it again in ChatPopupWait
			// after the delay.
			GameSystem.button_controller.NextLayer();

			// During the lounge tutorial the tutorial runs first; its second callback clears
			// button flags and calls this method again with 0.
			if( GameSystem.tutorial_contrller.IsTutorial( Academy.Tutorial.TutorialContrller.TutorialSequence.kLounge ) )
			{
				GameSystem.fade_controller.FadeOn(0, 0.5f, new Color());

				var tutorialState = this.gameObject.AddComponent<Academy.Tutorial.TutorialState>();
				tutorialState.StartTutorial(
					Academy.Tutorial.TutorialContrller.TutorialSequence.kLounge,
					delegate()
					{
						GameSystem.fade_controller.FadeOff();
					},
					delegate()
					{
						GameSystem.fade_controller.FadeOff();
						GameSystem.button_controller.ResetButtonFlagAll();
						this.DebugChatPopup(0);
					},
					(Academy.Common.SceneName)GameSystem.scene_manager.current_scene_id,
					(Academy.Common.SceneName)GameSystem.scene_manager.current_scene_id
				);
			}
			else
			{
				// The member list collider is switched off while the popup is up and switched back
				// on in EndChatPopup.
				var collider = ((ClassRoomController)GameSystem.scene_controller).member_list.gameObject.GetComponent<Collider>();
				if( null != collider )
				{
					collider.enabled = false;
				}

				// The black backdrop is placed at one layer below kSceneHeaderLayer, while the
				// popup is opened at kSceneHeaderLayer + 2.
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0, GameSystem.kSceneHeaderLayer - 1, 0.7f);
				this.StartCoroutine( this.ChatPopupWait() );
			}
        }

		/// @brief チャットポップアップ終了.
		/// @param	なし
		private void EndChatPopup()
		{
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);

			var collider = ((ClassRoomController)GameSystem.scene_controller).member_list.gameObject.GetComponent<Collider>();
			if( null != collider )
			{
				collider.enabled = true;
			}
		}

		private System.Collections.IEnumerator ChatPopupWait()
		{
			// ポップアップ表示がチラつくので、少し待ってからポップアップを出す
			yield return new WaitForSeconds( 0.3f );

			// Lowers the layer raised in DebugChatPopup, now that the wait is over.
			GameSystem.button_controller.BackLayer();

			// Closing the popup runs EndChatPopup; the camera passed in is looked up by the object
			// name "Camera" each time.
			GameSystem.popup_manager.SetChatPopup(
					delegate( int in_flag )
					{
						// チャットポップアップ終了 
						this.EndChatPopup();
						Debug.LogWarningFormat( "Closed chat popup t:{0}", Time.time );
					}
					, GameSystem.kSceneHeaderLayer + 2
					, GameObject.Find( "Camera" ).GetComponent<Camera>()
					, Academy.Popup.ChatPopup.ChatKind.Class
					, -1
					);
		}
		
		/// @brief チャットポップアップ表示ボタン処理.
		/// @param	なし
		/// @note	在校生通話連打デバッグ用
		private void DebugChat()
		{
			// Only a warning is logged, and nothing is wired, when the "DebugChat" object or its
			// DecisionButton is absent.
			var sampleButton = GameObject.Find( "DebugChat" );
			if (sampleButton == null)
			{
				Debug.LogWarning( "DebugChat is null." );
				return;
			}
			var component = sampleButton.GetComponent<Academy.UI.DecisionButton>();
			if (component == null)
			{
				Debug.LogWarning( "DebugChat is null." );
				return;
			}
			
			component.SetDelegate( DebugChatPopup );
		}
#region CallBack
		/// <summary>
		/// Clears the delegates on the serialized buttons and drops their references and the push
		/// delegates.
		/// </summary>
		private void OnDestroy()
		{
			if( this.introduction_button_ != null )
			{
				this.introduction_button_.SetDelegate( null );
				this.introduction_button_ = null;
			}

			if( this.twiter_button_ != null )
			{
				this.twiter_button_.SetDelegate( null );
				this.twiter_button_ = null;
			}

			if( this.facebook_button_ != null )
			{
				this.facebook_button_.SetDelegate( null );
				this.facebook_button_ = null;
			}

			if( this.line_button_ != null )
			{
				this.line_button_.SetDelegate( null );
				this.line_button_ = null;
			}

			this.push_press = null;
			this.push_release = null;
		}
#endregion CallBack
	}
}
