/*
 * Handles the room screen's side buttons. Initialize wires each ButtonTemplate to PushButton,
 * using its array index as the flag, so the order of button_push_ must match ButtonType. It also
 * hides every badge and pushes the buttons and banner to the right edge. Most buttons load another
 * scene. The arcana button instead opens the arcana book inside the room and sets a back-button
 * path that restores the room's header, launcher and state.
 */
using System.Collections;
using System.Collections.Generic;
using Academy.Common;
using Academy.ArcanaBattle.BattleSelect;
using Academy.Launcher;
using Academy.Tutorial;
using Academy.UI;
using Academy.Story;
using UnityEngine;

namespace Academy.MyRoom
{
	/**
	 * マイルームシーンのボタンが押された処理を記載してます
	 */
	public class MyRoomButton : MonoBehaviour
	{
		/// <summary>
		/// These values are used as indices into both button_push_ and badge_list_.
		/// </summary>
		public enum ButtonType
		{
			kStory,
			kArcana,
			kFriend,
			kResult,
			kOther,
			kFriendBigArcana,
		}
		#region member

		//! ボタン
		[SerializeField]
		ButtonTemplate[] button_push_;
		//! バッジ管理
		[SerializeField]
		BadgeNum[] badge_list_;
		//! バナー
		[SerializeField]
		Transform banner_transform_;

		MyRoomManager manager_;

		#endregion

		#region mono
		/**
		 * 初期設定
		 */
		public void Initialize(MyRoomManager manager)
		{
			for (int i = 0; i < button_push_.Length; ++i)
			{
				button_push_[i].SetDelegate(PushButton);
				// The index stored here comes back as the flag in PushButton; for example, the
				// third button (index 2) opens the friend scene.
				button_push_[i].return_flag = i;
			}
			for (int i = 0; i < badge_list_.Length; ++i)
			{
				// Badges stay hidden until RefreshBadge is called.
				badge_list_[i].BadgeActiveSet(false);
			}
			SetUpMenuButtonPosition();

			// manager_ is set only here, so RefreshBadge and the arcana handlers need Initialize
			// to have run.
			manager_ = manager;
		}

		/**
		 * バッジの数を最新に更新する
		 */
		public void RefreshBadge()
		{
			// ストーリー
			int story_badge = GameSystem.user.user_info.storyBadge;
			badge_list_[(int)ButtonType.kStory].BadgeNumSet(story_badge);
			badge_list_[(int)ButtonType.kStory].BadgeActiveSet( (story_badge > 0) );

			// 友達申請
			int friend_badge = GameSystem.user.user_info.friendBadge;
			badge_list_[(int)ButtonType.kFriend].BadgeNumSet(friend_badge);
			badge_list_[(int)ButtonType.kFriend].BadgeActiveSet( (friend_badge > 0) );

			// 大秘法の守護者
			int big_arcana_application_count = 0;
			// With no big-arcana info, the count stays 0 and that badge is hidden.
			if ( manager_.scene_controller_.home_info_data.frendBigArcana != null )
			{
				big_arcana_application_count = manager_.scene_controller_.home_info_data.frendBigArcana.heldCnt;
			}
			badge_list_[(int)ButtonType.kFriendBigArcana].BadgeNumSet(big_arcana_application_count);
			badge_list_[(int)ButtonType.kFriendBigArcana].BadgeActiveSet( (big_arcana_application_count > 0) );
		}

		/**
		 * ボタンが押された時の処理
		 */
		public void PushButton(int flag)
		{
			// kFriendBigArcana has no case, so a button with that index does nothing here.
			switch ((ButtonType)flag)
			{
			case ButtonType.kStory:
				ButtonStoryPush();
				break;
			case ButtonType.kArcana:
				// The launcher switches to its arcana-book page before the book opens.
				GameSystem.launcher.ChangeLauncherInformation(Launcher.Launcher.InfomationPage.ArcanaBook);
				ButtonArcanaPush();
				break;
			case ButtonType.kFriend:
				ButtonFriendPush();
				break;
			case ButtonType.kResult:
				ButtonResultPush();
				break;
			case ButtonType.kOther:
				ButtonOtherPush();
				break;
			}
		}

		/**
		 * ボタンの有効化無効化を設定(苦肉の策)
		 */
		public void ButtonEnableActive(bool active)
		{
			for (int i = 0; i < button_push_.Length; ++i)
			{
				button_push_[i].enabled = active;
				// Turns off the collider as well as the script, so taps are neither handled nor
				// picked up.
				button_push_[i].collider.enabled = active;
			}
		}

		/**
		 * マイルームのボタン表示非表示を設定
		 */
		public void MyRoomButtonActive(bool active)
		{
			gameObject.SetActive(active);
		}

		/**
		 * タイトルに戻るボタンが押された時の処理
		 */
		public void ButtonMenuPush()
		{
			// 画面タッチ無効にする
			GameSystem.button_controller.NextLayer();
			// ボタン移動
			manager_.myroom_menu_.ResetBattlePosition();
			// フェードアニメ
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f);
		}

		/**
		 * メニューボタンが右にずれてます
		 */
		void SetUpMenuButtonPosition()
		{
			// 必ず32の半分で配置する事
			float button_push_width = GameSystem.GetGameWidth() / 2;
			Vector3 pos;
			// 右側のボタン
			for (int i = 0; i < button_push_.Length; ++i)
			{
				pos = button_push_[i].transform.localPosition;
				// Every button goes 10 units right of the screen centre and the banner 140 left of
				// it. Example: a width of 640 puts the buttons at x 330 and the banner at x 180,
				// with y and z kept.
				button_push_[i].transform.localPosition = new Vector3(button_push_width + 10, pos.y, pos.z);
			}

			pos = banner_transform_.localPosition;
			banner_transform_.localPosition = new Vector3(button_push_width - 140, pos.y, pos.z);
		}

		/**
		 * チュートリアル選択肢Yes
		 */
		void PushTutorialQuestionYes(int in_flag)
		{
			// Records the battle step as the previous tutorial step before the story scene loads.
			GameSystem.tutorial_contrller.previous_sequence = TutorialContrller.TutorialSequence.kBattle;
			
			StoryManager.SetReturnScene( SceneName.BattleSelect, SceneName.BattleSelect );
			// After the story, the game returns to the battle-select scene.
			StoryManager.SetStoryNumber( 0, 2 );
			GameSystem.scene_manager.NextScene((int)SceneName.Story, true, true);
		}
		/**
		 * チュートリアル選択肢No
		 */
		void PushTutorialQuestionNo(int in_flag)
		{
			// Passes itself as the retry method, so a failed finish call can run this same handler
			// again.
			StartCoroutine( TutorialFinish( PushTutorialQuestionNo ) );
		}
		private IEnumerator TutorialFinish( ButtonTemplate.DelegateFlag in_retry_method )
		{
			// Waits for the tutorial-finish connection; CloseRePlayOrientation then opens battle
			// select.
			yield return StartCoroutine( GameSystem.tutorial_contrller.TutorialFinishConnection( CloseRePlayOrientation, in_retry_method, TutorialContrller.TutorialSequence.kBattle ) );
		}
		void CloseRePlayOrientation(int in_flag)
		{
			GameSystem.scene_manager.NextScene((int)SceneName.BattleSelect, true, true);
		}

		/**
		 * ストーリーボタンが押された時の処理
		 */
		void ButtonStoryPush()
		{
			if ( GameSystem.tutorial_contrller.IsTutorial( TutorialContrller.TutorialSequence.kStory ) == true )
			{
				// フェードイン
				GameSystem.fade_controller.FadeOn(0, 0.5f, new Color());
				// Adds a new TutorialState to this object on each press made while the story
				// tutorial is active.
				TutorialState script = gameObject.AddComponent< TutorialState >();
				script.StartTutorial
				(
					TutorialContrller.TutorialSequence.kStory, 
					// チュートリアル確認中断のペコちゃん選択肢Noの追加処理
					() =>
					{
						// フェードアウト
						GameSystem.fade_controller.FadeOff();
					},
					// チュートリアル最終確認のペコちゃん選択肢Yesの追加処理
					() =>
					{
						// フェードアウト
						GameSystem.fade_controller.FadeOff();
						GameSystem.scene_manager.NextScene((int)SceneName.BookShelf, true, true);
					},
					SceneName.BookShelf, SceneName.BookShelf,
					0
				);
				// In tutorial mode, the bookshelf scene opens only from the final-confirmation Yes
				// callback.
				return;
			}
			
			GameSystem.scene_manager.NextScene((int)SceneName.BookShelf, true, true);
		}

		/**
		 * 大アルカナボタンが押された時の処理
		 */
		void ButtonArcanaPush()
		{
			// Blocks taps on lower layers while the book is open; ArcanaBookActiveBack calls
			// BackLayer to undo this.
			GameSystem.button_controller.NextLayer();
			GameSystem.launcher.ActiveButton();

			// マイルーム状態を変更
			manager_.scene_controller_.myroom_state.SetState<MyRoomState.ArcanaBookState>();
			manager_.arcana_book_.list_select.select_skip_flag = false;
			manager_.ArcanaBookActive(true);
			manager_.arcana_book_.arcana_card_list.minor_arcana_list.select_skip_flag = false;
			// The book's back button leads to ArcanaBookActiveBack, which undoes the changes made
			// here.
			manager_.arcana_book_.list_select.BackButtonDelegate(ArcanaBookActiveBack);
			// ヘッダーのタイトルページを変更
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.ArcanaBook);
			manager_.scene_controller_.arcana_book_bg.SetActive(true);
			// -1 marks that no scene is current while the book is shown over the room;
			// ArcanaBookActiveBack sets it back to the room.
			GameSystem.scene_manager.current_scene_id = -1;
			GameSystem.launcher.SetLauncherButtonSprite();
			manager_.arcana_book_.list_select.ButtonListActive(true);
		}
		void ArcanaSkipBackButton( int flag )
		{
			// Runs the header back animation without a callback, then uses the normal back path.
			GameSystem.header.BackButtonAnimation( false, null );
			manager_.arcana_book_.arcana_card_list.minor_arcana_list.SkipBackButton();
			ArcanaBookActiveBack( 0 );
			manager_.scene_controller_.myroom_state.SetState<MyRoomState.IdleState>();
		}
		/**
		 * 戻る
		 */
		void ArcanaBookActiveBack(int flag)
		{
			// BackButtonAnimationEnd resets the header back button once the animation ends.
			GameSystem.header.BackButtonAnimation(false, BackButtonAnimationEnd);

			GameSystem.scene_manager.current_scene_id = (int)SceneName.MyRoom;
			GameSystem.launcher.SetLauncherButtonSprite();
			GameSystem.button_controller.BackLayer();
			GameSystem.launcher.ActiveButton();
			manager_.ArcanaBookActive(false);
			// ランキング情報
			List<string> timeline_info = new List<string>();
			// Board ranking lines come first, followed by the user's own ranking lines.
			timeline_info.AddRange( manager_.scene_controller_.AddBoardRankingTimeLine() );
			timeline_info.AddRange( manager_.scene_controller_.AddRankingInfoTimeLine() );
			GameSystem.launcher.ChangeLauncherInformation(
				Launcher.Launcher.InfomationPage.MyRoom,
				timeline_info
			);
			GameSystem.header.PageTitleIdSet(Header.Header.PageTitle.MyRoom);
			manager_.scene_controller_.arcana_book_bg.SetActive(false);

			// マイルーム状態を変更
			manager_.scene_controller_.myroom_state.SetState<MyRoomState.IdleState>();
		}

		/*ヘッダーの戻るボタンアニメを終えたら戻るボタンを元に戻す*/
		void BackButtonAnimationEnd()
		{
			GameSystem.header.ResetBackButton();
		}

		/**
		 * フレンドボタンが押された時の処理
		 */
		void ButtonFriendPush()
		{
			GameSystem.scene_manager.NextScene((int)SceneName.Friend, true, true);
		}

		/**
		 * リザルトボタンが押された時の処理
		 */
		void ButtonResultPush()
		{
			GameSystem.scene_manager.NextScene((int)SceneName.MyRecord, true, true);
		}

		/**
		 * その他ボタンが押された時の処理
		 */
		void ButtonOtherPush()
		{
			GameSystem.scene_manager.NextScene((int)SceneName.Other, true, true);
		}

		void OnDestroy()
		{
			for ( int i = 0; i < button_push_.Length; ++i )
			{
				// Clears each button's delegate so none can call PushButton after this object is
				// destroyed.
				button_push_[i].DelegateClear();
			}
		}
		#endregion
	}
}
