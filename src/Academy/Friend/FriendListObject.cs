/*
 * Sorts a list of friend records by the chosen sort type, marks each record with its position,
 * view mode and sort type, hands the list to FriendList to build the rows, and then scrolls to the
 * player's own row. Preparation sets up the list with the item template and loads the empty-list
 * texts. Each frame, Update drives two things: an automatic toggle that cycles the view mode of
 * the rows after 12 seconds without vertical scrolling, and the color and balloon animation of
 * rows with a big arcana. The view index, the toggle timer and auto_update_ are shared by
 * CreateFriendList, the view-mode setters and the toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Academy;

namespace Academy.Friend
{
	public class FriendListObject : FriendObjectBase {
		/// <summary>
		/// View modes for ordinary rows; SetViewModeIndex picks one with index % 3.
		/// </summary>
		public static readonly ViewMode[] NORMAL_VIEW_MODE = {
			ViewMode.kViewModeFBA,
			ViewMode.kViewModeUserData,
			ViewMode.kViewModeDegreeData
		};
		
		/// <summary>
		/// View modes for rows whose is_friend_bigarcna is set; SetViewModeIndex picks one with
		/// index % 2.
		/// </summary>
		public static readonly ViewMode[] OPEN_FBA_VIEW_MODE = {
			ViewMode.kViewModeFBAOpen,
			ViewMode.kViewModeFBA
		};

		/// <summary>
		/// Compared against the int sort_type_ in CreateFriendList; kMax has no case and falls to
		/// the default branch.
		/// </summary>
		public enum SortType {
			kLogin		= 0,
			kHitRate	= 1,
			kLevel		= 2,
			kRanking	= 3,
			kPeriodRanking = 4,
			kFriendBigArcana = 5,
			kMax
		};

		/// <summary>セパレート数.</summary>
		private const int SCROLL_FRIEDN_COUNT = 3;

		public List<FriendData> friend_data_list { get { return friend_data_list_; } }
		/// <summary>
		/// Holds the same list instance that was last passed to CreateFriendList, in sorted order,
		/// so its indices are the sorted positions.
		/// </summary>
		private List<FriendData> friend_data_list_ = new List<FriendData>();//!< プレイヤーリスト

		public FriendList friend_list { get { return friend_list_; } }
		[SerializeField]
		private FriendList friend_list_;

		/// <summary>フレンドがいない時のオブジェクト.</summary>
		public GameObject no_friend_text_object { get { return no_friend_text_object_; } }
		[SerializeField]
		private GameObject no_friend_text_object_ = null;

		/// <summary>アイテムマスター.</summary>
		[SerializeField]
		private FriendItem friend_item_master_;
		/// <summary>キャラクターアイコンバインドロード.</summary>
		public CharacterIconBindLoad character_icon_bind_load { get { return character_icon_bind_load_; } }
		[SerializeField]
		private CharacterIconBindLoad character_icon_bind_load_;

		public UILabel no_friend_text { get { return no_friend_text_; } }
		/// <summary>ノーフレンドテキスト.</summary>
		[SerializeField]
		private UILabel no_friend_text_;


		/// <summary>
		/// Needs at least three entries, because Preparation assigns indices 0 to 2 and List
		/// assignment past Count throws.
		/// </summary>
		[SerializeField] [Multiline]
		private List<string> no_friend_list_text_ = new List<string>();
		/// <summary>スワイプバー.</summary>
		[SerializeField]
		private GameObject slider_;

		/// <summary>ソートタイプ.</summary>
		public int sort_type { set { sort_type_ = value; } get { return sort_type_; } }
		/// <summary>
		/// Read by CreateFriendList, so it must be set before that call to take effect.
		/// </summary>
		private int sort_type_ = 0;//!< ソートタイプ

		/// <summary>ビューインデックス.</summary>
		private int view_index_ = 0;//!< ビューインデックス

		/// <summary>自動トグルONOFF.</summary>
		public bool auto_update { set { auto_update_ = value; } get { return auto_update_; } }
		/// <summary>
		/// Gates the 12-second view toggle; CreateFriendList turns it on.
		/// </summary>
		private bool auto_update_ = false;//!< 自動トグル

		/// <summary>
		/// 準備
		/// </summary>
		/// <param name="in_controller">In_controller.</param>
		public override void Preparation( FriendController in_controller ) {
			base.Preparation( in_controller );
			// フレンドリストの準備
			friend_list_.Init<FriendItem>( friend_item_master_ );

			// テキストを設定
			for ( int i = 0 ; i < SCROLL_FRIEDN_COUNT ; i++ ) {
				// Keys are built from i + 1, so i = 0 reads "FRIEND_TEXT_01" and i = 2 reads
				// "FRIEND_TEXT_03".
				no_friend_list_text_[ i ] = GameTextBank.GameTextList.GetTable("Friend", "FRIEND_TEXT_0" + (i+1).ToString() ).text;
			}
		}

		/// <summary>
		/// 非表示.
		/// </summary>
		/// <param name="hide_status">Hide status.</param>
		public override void Hide( FriendObjectBase.HideStates hide_status ) {
			base.Hide( hide_status );

			// フレンドリストを非表示
			transform.localPosition = new Vector3( 0.0f , 0.0f , 100.0f );
		}

		/// <summary>
		/// ノーフレンドのラベルにテキストを設定する.
		/// </summary>
		/// <param name="in_index">テキストインデックス</param>
		public void SetNoFriendText( int in_index ) {
			// in_index must be inside no_friend_list_text_, normally 0 to 2.
			no_friend_text_.text = no_friend_list_text_[ in_index ];
		}

		/// <summary>
		/// スワイプバーの をアクティブに設定します.
		/// </summary>
		/// <param name="in_active">If set to <c>true</c> in_active.</param>
		public void SetActiveSlider( bool in_active ) {
			slider_.SetActive( in_active );
		}

		/// <summary>
		/// フレンド一覧の作成.
		/// </summary>
		/// <param name="in_friend_data_list">In friend data list.</param>
		public void CreateFriendList( List<FriendData> in_friend_data_list ) {
			// A null list turns off scrolling and returns before any sorting, so the stored list
			// and the existing rows stay as they were.
			if ( in_friend_data_list == null ) {
				slider_.SetActive( false );
				friend_list_.ui_scroll_view.enabled = false;
				return;
			}
			else {
				// Up to three friends fit without scrolling, so the slider and scroll view are
				// off; from four friends on, both are enabled.
				if ( in_friend_data_list.Count <= SCROLL_FRIEDN_COUNT ) {
					slider_.SetActive( false );
					friend_list_.ui_scroll_view.enabled = false;
				}
				else {
					slider_.SetActive( true );
					friend_list_.ui_scroll_view.enabled = true;
				}
				
				
			}

			// 第二ソート
			in_friend_data_list.Sort
			(
				( FriendData a , FriendData b ) => {
					// Tiebreak pass ordering by numeric friend ID; the later sorts are List.Sort,
					// which is not stable, so this order is not guaranteed to survive among equal
					// keys. friendId must parse as a long or this throws.
					return long.Parse(a.friendId).CompareTo(long.Parse(b.friendId));
				}
			);

			// アイテムのソート
			int view_mode = 0;//!< デフォルトは自分自身
			// Ranking sorts use view mode 1 and the others use 0; the value later goes to
			// view_index_ and to each record.
			switch ( sort_type_ ) {
			case (int)FriendListObject.SortType.kLogin:
				{
					view_mode = 0;
					// 降順にソート
					in_friend_data_list.Sort
					(
						( FriendData a , FriendData b ) => {
							// Newest login first: with a = 100 and b = 200 the result is positive,
							// so b comes before a.
							return (int)( b.lastLoginDate - a.lastLoginDate );
						}
					);
				}
				break;
			case (int)FriendListObject.SortType.kHitRate:
				{
					view_mode = 0;
					in_friend_data_list.Sort
					(
						( FriendData a , FriendData b ) => {
							// ヒット数( 算出 )
							float a_r = ( a.friendInfo.totalPrediction <= 0 ) ? 0.0f : (float)a.friendInfo.hittimes / (float)a.friendInfo.totalPrediction;
							// A friend with no predictions counts as rate 0. With a = 3/4 and b =
							// 1/2, comp_hitrate is -0.25, so the result is -1 and a comes first
							// (highest rate first).
							float b_r = ( b.friendInfo.totalPrediction <= 0 ) ? 0.0f : (float)b.friendInfo.hittimes / (float)b.friendInfo.totalPrediction;
							float comp_hitrate = b_r - a_r;

							if( comp_hitrate > 0.0f ) return 1;
							if( comp_hitrate < 0.0f ) return -1;

							return 0;
						}
					);
				}
				break;
			case (int)FriendListObject.SortType.kLevel:
				{
					view_mode = 0;
					in_friend_data_list.Sort
					(
						( FriendData a , FriendData b ) => {
							// Highest level first.
							return (int)( b.level - a.level );
						}
					);
				}
				break;
			case (int)FriendListObject.SortType.kRanking:
				{
					view_mode = 1;
					in_friend_data_list.Sort
					(
						( FriendData a , FriendData b ) => {
							// 順位
							int a_rank = ( a.ranking.rank > 0 ) ? a.ranking.rank : int.MaxValue;
							// An unranked friend (rank 0 or below) becomes int.MaxValue and sinks
							// to the end. Ranks 2 and 5 give -3, so rank 2 comes first; equal
							// ranks put the higher point first.
							int b_rank = ( b.ranking.rank > 0 ) ? b.ranking.rank : int.MaxValue;

							// 順位でソート
							int comp_rank = a_rank - b_rank;

							// 順位が同じならポイントでソート
							if( comp_rank == 0 ) {
								comp_rank = b.ranking.point - a.ranking.point;
							}

							return comp_rank;
						}
					);
				}
				break;
			case (int)FriendListObject.SortType.kPeriodRanking:
				{
					view_mode = 1;
					in_friend_data_list.Sort
					(
						( FriendData a , FriendData b ) => {
							// 順位
							int a_rank = ( a.ranking.period_rank > 0 ) ? a.ranking.period_rank : int.MaxValue;
							// Same as rank, but with period_rank and no point tiebreak.
							int b_rank = ( b.ranking.period_rank > 0 ) ? b.ranking.period_rank : int.MaxValue;
							
							return a_rank - b_rank;
						}
					);
				}
				break;
			case (int)FriendListObject.SortType.kFriendBigArcana:
				{
					view_mode = 0;
					in_friend_data_list.Sort
					(
						( FriendData a , FriendData b ) => {
							// True when there is no big arcana or it does not allow help; such
							// friends are pushed to the end with int.MaxValue.
							System.Func<API.FriendInformationData.FriendListData.FriendBigArcana, bool> largeToMaxFunc =
								(API.FriendInformationData.FriendListData.FriendBigArcana data) => {
								// フレ大が無いか参加できないなら最後尾にします
								return (data == null || data.allowHelpFlag == false);
							};


							// ソートをずらすことでOPENを一番上に表示する
							int a_level = (int)( largeToMaxFunc(a.friendBigArcana) == false ? a.friendBigArcana.startTime: int.MaxValue );
							// Otherwise the earlier startTime comes first; the player's own entry
							// is then forced to 0 so it leads.
							int b_level = (int)( largeToMaxFunc(b.friendBigArcana) == false ? b.friendBigArcana.startTime: int.MaxValue );
							
							// 自分自身なら完全に一番上にする
							a_level = ( a.friendId == GameSystem.user.parameter.friendId ) ? 0 : a_level;
							b_level = ( b.friendId == GameSystem.user.parameter.friendId ) ? 0 : b_level;

							return a_level - b_level;
						}
					);
				}
				break;
			default:
				{
					view_mode = 0;
					// This branch sorts the stored friend_data_list, so in_friend_data_list keeps
					// the friend-ID order from the first pass.
					friend_data_list.Sort
					(
					 (FriendData a , FriendData b) => 0
					);


				}
				break;
			}


			// ユーザリストのインデックスを保存
			for ( int i = 0 ; i < in_friend_data_list.Count ; i++ ) {
				FriendData item = in_friend_data_list[ i ];
				// rank is overwritten with the 0-based sorted position.
				item.rank = i;
				item.view_mode = view_mode;
				item.sort_type = (SortType)sort_type_;

				// フレンド大アルカナが無いか参加可能な時はデフォルト表示
				if (item.friendBigArcana == null || item.friendBigArcana.allowHelpFlag) {
					// Only records whose big arcana exists and does not allow help keep the
					// ranking view mode 1.
					item.view_mode = 0;
				}

			}

			//-----------------------------------------------
			// 状態更新するぜぇ
			toggle_timer_ = 0.0f;
			// Restarts the toggle count from the mode just applied, so the next automatic switch
			// moves to view_mode + 1.
			view_index_   = view_mode;
			auto_update_  = true;

			// リストを生成
			friend_list_.CreateList( in_friend_data_list );

			// データ保存
			friend_data_list_ = in_friend_data_list;

			// NGバルーンの生成
			SetupNGBalloon();
			//------------------------------------------------
			//「 フレ大状態 」から「 通常のフレンド情報 」に切り替わると、自分だけ少しずれてしまう
			//なので差し込み――
			ScrollToMyself();
		}


		/// <summary>指定したフレンドを中央にスクロールする.</summary>
		/// <param name="s">フレンドID.</param>
		public void OnCenterFriendBigArcanaItem( string s ) {

			// Scroll value = (height * i - (325 - height / 2)) / (Count * height - 650). With
			// height 100, i = 5 and Count 10: (500 - 275) / 350 ≈ 0.643. If the id is not found,
			// the scroll is left unchanged.
			float item_height_half = friend_item_master_.height/2.0f;

			float move_pos_y = 325.0f;			
			move_pos_y -= item_height_half;

			// 中央にスクロールしたものがフレ大なら
			for( int i=0;i < friend_data_list_.Count; i++  ) {

				if( friend_data_list_[i].friendId == s ) {

					friend_list_.scroll_bar.value = (((friend_item_master_.height * i) - move_pos_y) / ( (friend_data_list_.Count * friend_item_master_.height) - 650 ) );
					friend_list_.OnScrollBarValue();

					break;
				}				
			}


		}

		/// <summary>現在の自己紹介文を更新.</summary>
		/// <param name="new_introduction">新しい自己紹介</param>
		public void ReflectionIntroduction( string new_introduction ) {
			// Passes the new introduction on to FriendList.
			friend_list_.ReflectionIntroduction( new_introduction );
		}


		// ビューモードを切り替え
		public void SwitchNextViewMode() {
			// 6 is divisible by both table lengths, so wrapping from 5 to 0 keeps both cycles in
			// step: ordinary rows go 0,1,2,0,1,2 and big arcana rows go 0,1,0,1,0,1.
			int max = NORMAL_VIEW_MODE.Length * OPEN_FBA_VIEW_MODE.Length;
			SetViewModeIndex( (view_index_ + 1) % max );	
		}


		/// <summary>
		/// ビューモードを切り替えます.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetViewModeIndex( int index ) {
			// トグルのタイマーを初期化
			toggle_timer_ = 0.0f;
			// The index is stored unreduced and each row reduces it by its own table. For example,
			// index 4 gives ordinary rows kViewModeUserData and big arcana rows kViewModeFBAOpen.
			view_index_   = index;

			// リストを取得
			List<KeyValuePair<FriendData, Transform>> item_object_list = friend_list_.item_object_list;
			List<FriendItem> item_list = item_object_list.Select( p => p.Value.GetComponent<FriendItem>() ).ToList();
			
			// ビューモードを切り替えます
			foreach ( FriendItem item in item_list ) {
				ViewMode[] mode_table = null;
				
				if ( item.is_friend_bigarcna ) {
					mode_table = OPEN_FBA_VIEW_MODE;
				}
				else {
					mode_table = NORMAL_VIEW_MODE;
				}

				// インデックスの色数で切り分け
				item.SetViewMode( mode_table[ index % mode_table.Length ] );	
			}
		}

		/// <summary>
		/// ビューモードを切り替えます (天動的に固定化されます)
		/// </summary>
		/// <param name="mode">Mode.</param>
		public void SetViewMode( ViewMode mode ) {
			// トグルのタイマーを初期化
			toggle_timer_ = 0.0f;
			// Resetting to 0 means the next automatic toggle moves to index 1.
			view_index_   = 0;
			
			// リストを取得
			List<KeyValuePair<FriendData, Transform>> item_object_list = friend_list_.item_object_list;
			List<FriendItem> item_list = item_object_list.Select( p => p.Value.GetComponent<FriendItem>() ).ToList();
			
			// ビューモードを切り替えます
			foreach ( FriendItem item in item_list ) {
				ViewMode[] mode_table = null;
				
				if ( item.is_friend_bigarcna ) {
					mode_table = OPEN_FBA_VIEW_MODE;
				}
				else {
					mode_table = NORMAL_VIEW_MODE;
				}

				// 共通のモードが対象しているか? リストに対応していなければ先頭を指定 しているか
				if( mode_table.Count( m => m == mode ) > 0 ) {
					item.SetViewMode( mode );
				}
				else {
					item.SetViewMode( mode_table[ 0 ] );
				}

			}
			
		}

		/// <summary>かたっぱしから全く存在を無かったことに</summary>
		public void ClearList() {
			// friend_data_list_ is the list the caller passed to CreateFriendList, so clearing it
			// also empties that caller's list.
			friend_list_.AllDespown();
			friend_list_.transform.localPosition = Vector2.zero;
			friend_list_.ui_panel.clipOffset = new Vector2(0.0f, 20.0f);	
			friend_data_list_.Clear();
		}
		
		/// <summary>
		/// スクロールを自分自身にもってく
		/// </summary>
		void ScrollToMyself() {
			
			// Runs only when scrolling is on (more than three friends), and not for the big arcana
			// sort, which already puts the player first.
			if ( slider_.activeSelf && sort_type_ != (int)SortType.kFriendBigArcana ) {
				int tmp = 0;
				
				// 自分自身を探してー
				for ( int i = 0; i < friend_data_list_.Count; i++ ) {
					// If the player's entry is not found, tmp stays 0 and the slider goes to the
					// top.
					if (friend_data_list_[i].friendId == GameSystem.user.header_data.user_param_.friendId) {
						
						tmp = i;
						
						break;
					}
				}
				
				
				UISlider uiSlider = slider_.GetComponent<UISlider>();
				
				// indexがしきい値(ちょうど3人表示で自分自身のスクロールが挙動不審に成らないように_
				if ( SCROLL_FRIEDN_COUNT <= tmp ) {
					
					float value;
					
					// 要素数の百行換算
					float agu = (float)1 / (float)friend_data_list_.Count;

					value = (float)tmp / (float) friend_data_list_.Count;
					
					
					if ( uiSlider != null ) {
						// 一回位置を蹴っ飛ばしてやるのがコツ((
						uiSlider.value = 0.0f;
						if( tmp <= (float)friend_data_list_.Count / 2.0f ) {
							uiSlider.value = value - (agu * 1.0f);
						}
						else {
							uiSlider.value = value + (agu * 1.0f);
						}
					}
				}
				else {
					// つねに先頭
					uiSlider.value = 0.0f;
				}
				
			}
			
		}

		/// <summary>NGバルーンの状態更新をかける.</summary>
		private void SetupNGBalloon() {
			// リストを取得
			List<KeyValuePair<FriendData, Transform>> item_object_list = friend_list_.item_object_list;
			// Sets the NG balloons once, right after the rows are built; UpdateItemAnimation then
			// refreshes them every frame.
			List<FriendItem> item_list = item_object_list.Select( p => p.Value.GetComponent<FriendItem>() ).ToList();

			// NGバルーンを更新します
			foreach ( FriendItem item in item_list ) {
				UpdateNGBalloon( item );
			}
		}

//-----------------------------------------------------------------------------

#region アニメーション

		[SerializeField]
		private AnimationCurve base_color_animation_ = null;
		/// <summary>
		/// Never reset and shared by all rows, so every big arcana row shows the same point of the
		/// curve.
		/// </summary>
		private float base_color_animation_timer_ = 0.0f;

		// バルーンアニメーション
		[SerializeField]
		private TweenPosition balloon_move_ = null;

		/// <summary>
		/// Reset by CreateFriendList and both view-mode setters, including the switch that
		/// UpdateAutoToggle triggers.
		/// </summary>
		private float toggle_timer_ = 0.0f;

		#endregion

		private void Update() {
			UpdateAutoToggle();

			UpdateItemAnimation();
		}

		/// <summary>
		/// Scrolling pauses the timer but does not reset it. Once it passes 12 seconds,
		/// SwitchNextViewMode resets it through SetViewModeIndex.
		/// </summary>
		private void UpdateAutoToggle() {
			// 動いてないなら トグルのタイマーを加算
			if( friend_list_.ui_scroll_view.currentMomentum.y == 0.0f && auto_update_ ) {
				// トグルのタイマーを加算
				toggle_timer_ += Time.deltaTime;

				// トグルのタイマーがしきい値を越えていたら
				if( toggle_timer_ > 12.0f ) {
					Debug.Log( "UpdateAutoToggle" );

					// 次のトグルへ
					SwitchNextViewMode();
				}
			}

		}

		/// <summary>
		/// Rebuilds the row list every frame. NG balloons are refreshed for all rows, but color and
		/// balloon motion only for big arcana rows.
		/// </summary>
		private void UpdateItemAnimation() {
			// 時間を更新
			base_color_animation_timer_ += Time.deltaTime;

			// リストを取得
			List<KeyValuePair<FriendData, Transform>> item_object_list = friend_list_.item_object_list;
			List<FriendItem> item_list = item_object_list.Select( p => p.Value.GetComponent<FriendItem>() ).ToList();

			// アイテムごとに更新します
			foreach ( FriendItem item in item_list ) {

				// NGバルーンの状態更新をかける
				UpdateNGBalloon( item );

				// フレ大ではないならアニメーションを再生しない
				if ( item.is_friend_bigarcna == false ) continue;

				// 背景の色を更新
				UpdateBaseColor( base_color_animation_timer_ , item );

				// バルーンの動作を更新
				UpdateBalloonMove( item );
			}
		}

		/// <summary>
		/// Red stays at 1 while green and blue follow the curve, so a curve value of 1 gives white
		/// and 0 gives pure red.
		/// </summary>
		private void UpdateBaseColor( float in_time , FriendItem in_item ) {
			// アニメーションを評価
			float pos_a = base_color_animation_.Evaluate( in_time );
			
			// 色を更新
			in_item.base_color = new Color( 1.0f , pos_a , pos_a );
		}

		/// <summary>
		/// Every big arcana row receives the same current tween value.
		/// </summary>
		private void UpdateBalloonMove( FriendItem in_item ) {
			// 現在の値から位置を取得
			in_item.UpdateBalloon( balloon_move_.value );
		}

		/// <summary>
		/// Only the player's own row can show the NG balloon, and only when the player's big arcana
		/// status is neither create nor enter; every other row is set to false.
		/// </summary>
		private void UpdateNGBalloon( FriendItem in_item ) {
			bool isNG = false;

			// 自分自身のとき、
			if ( (long)in_item.userId == GameSystem.user.parameter.user_id ) {
				// 主人公が自分自身で大アルカナを作っていないとき
				int myStatus = controller_.myselfBigArcanaStatus.status;
				if ( API.GetFriendMajorStatusAPI.is_create( myStatus ) || 
					API.GetFriendMajorStatusAPI.is_enter( myStatus ) ) {
					isNG = false;
				}
				else{
					isNG = true;
				}
			}

			in_item.viewNGBalloon( isNG );
		}



//-----------------------------------------------------------------------------
	}
}
