/*
 * Drives the special-event contest screen. Setup stores the controller, initializes the vote
 * arcana list and the reward popup, wires the reward and guide buttons, and starts with the
 * confirm popup and reward button hidden. OpenArcanaList is a coroutine that callers can wait on
 * until the list closes and the guide button texture has loaded. Button handlers pass their work
 * to the controller, so Setup has to run before any of them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using API;
using Academy;
using Academy.Arcana;
using Academy.UI;
using Academy.ArcanaBook;

namespace Academy {
	namespace SpecialEvent {
		public class SpecialEventContestObject : MonoBehaviour{
			[SerializeField] VoteArcanaList main_arcana_list_				= null;
			[SerializeField] SpecialEventVoteConfirmPop vote_pop_			= null;
			[SerializeField] DecisionButton vote_reward_button_			    = null;
			[SerializeField] SpecialEventTexButtonObject arcana_index_button_ = null;
			[SerializeField] SpecialEventVoteReward vote_reward_popup_	    = null;
			[SerializeField] AndroidBackKey android_backkey_				= null;


			/// <summary>
			/// Assigned only in Setup; every handler and OpenArcanaList depend on it.
			/// </summary>
			SpecialEventController controller_ = null;
			Texture2D texture_book_ = null;
			Texture2D texture_list_ = null;

			int contest_number_ = 0;

			public VoteArcanaList arcana_list {
				get {
					return main_arcana_list_;
				}
			}
			public SpecialEventVoteConfirmPop vote_pop {
				get {
					return vote_pop_;
				}
			}
			public int contest_number {
				get { return contest_number_; }
				set { contest_number_ = value; }
			}
			public void SetAndroidBackKey(DecisionButton button)
			{
				// Points the back key at the given button's OnClick, or at no object when null is
				// passed, as Setup does.
				android_backkey_.SetSendMessageObject(button != null ? button.gameObject : null, "OnClick");
			}
//=========================================================================
			//セットアップ
//=========================================================================
			public void Setup(SpecialEventController controller){
				controller_ = controller;

				//メインのスクロールマガジンラック
				main_arcana_list_.Initialize( controller_ );

				//各ボタンの入力受け付け設定
				vote_reward_button_.SetDelegate ( OnVoteRewardButton ); 
				arcana_index_button_.button.SetDelegate( OnArcanaIndexButton );

				//投票成功報酬
				vote_reward_popup_.Init( controller );

				//AndroidBackKey
				this.SetAndroidBackKey(null);
				
				//ポップアップ無効化
				vote_pop_.gameObject.SetActive ( false );

				//報酬受け取りボタンチェック
				vote_reward_button_.gameObject.SetActive ( false );
			}

			/// <summary>
			/// 投票確認ポップアップを開く
			/// </summary>
			public void OpenPop( string name_text, string vote_text ){
				// A null name hides the popup, but SetData is still called with the same values.
				vote_pop_.gameObject.SetActive ( name_text != null ? true : false );
				vote_pop_.SetData( name_text, vote_text );
			}

			/// <summary>
			/// 投票結果報酬ボタンの表示切替
			/// </summary>
			public void SetActiveVoteRewardButton( bool active, bool layer ){
				// The layer is set before visibility, so the button appears or hides with the
				// chosen layer already applied.
				if( layer ){
					vote_reward_button_.ResetLayer();
				}else{
					vote_reward_button_.OutLayer();
				}
				vote_reward_button_.gameObject.SetActive( active );
			}

			/// <summary>
			/// 通常リストを開く
			/// </summary>
			public IEnumerator OpenArcanaList( MonoBehaviour mono ){
				//アルカナリストから
				main_arcana_list_.Setup();
				// Yields each frame while the list is busy or its vote sub-list object is still
				// active.
				while( main_arcana_list_.is_busy || main_arcana_list_.vote_arcana_list.gameObject.activeSelf ){
					yield return 0;
				}

				//テクスチャが容易できているかチェック
				while( !controller_.IsMatchLoadEnd ( arcana_index_button_.tex ) ){
					yield return 0;
				}

				yield return 0;
			}
				
			//投票報酬を獲得
			public void OpenVoteReward( SpecialBonusReward present, ButtonTemplate.DelegateFlag callback ){
				vote_reward_popup_.Open( present, callback );
			}

		//投票報酬ボタン------
			///<summary>
			///投票報酬ボタン
			///</summary>
			void OnVoteRewardButton(int f){
				// The button leaves its layer before the controller handles the returned flag.
				vote_reward_button_.OutLayer ();
				controller_.OnVoteSpRewardDicisionIcon ( f ); 
			}

		//アルカナ解説------
			public void OnArcanaIndexButton(int flag){

				var p = URLList.GetUrl( "GuardianIndex" );
				Debug.LogFormat( "OnArcanaIndexButton : {0}", p.GetURL() );
				// A Browser view type opens the URL outside the app and returns; any other type
				// shows it in the controller's webview.
				if( p.GetViewType() == URL.ViewType.Browser ){
					Application.OpenURL( p.GetURL() );
					return;
				}else{
					controller_.ShowWebview( p.GetURL(), null );
				}
			}
//=========================================================================
		//終了
//=========================================================================
			void OnDestroy(){
				//バナー削除
				if( texture_book_ != null ) Destroy( texture_book_ );
				if( texture_list_ != null ) Destroy( texture_list_ );

				// Delegates are cleared before the references are dropped, while the button
				// reference is still set.
				vote_reward_button_.DelegateClear();

				texture_book_ = null;
				texture_list_ = null;
				main_arcana_list_ = null;
				vote_pop_ = null;
				vote_reward_button_ = null;

				controller_ = null;
			}
		}
	}
}
