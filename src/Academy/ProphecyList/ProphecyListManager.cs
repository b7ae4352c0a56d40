/*
 * Runs a four-page prophecy list screen: a horizontal pager whose pages (current prophecies,
 * awaiting answer, answered, awaiting explanation) each hold their own vertically scrolling list.
 * Initialize must run first: it builds a UIScrollManager, scrollbar and drag area on every page,
 * fills each page with a fixed set of pooled item buttons wrapped in a ProphecyListScroll, then
 * restores the saved sort order, the selected page and the sort pulldown. After data arrives, the
 * controller feeds each page through the CreateList-style and SortData-style methods, and Update
 * refreshes every page's scroll and the up/down arrows each frame. Page index 0 to 3 follows the
 * PredictionType order and is shared by prediction_params_, scroll_list_, prediction_obj_list_ and
 * page_count_.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy.Common;
using Academy.UI;
using API;
using Academy.UICommon;

namespace Academy.ProphecyList
{
    public class ProphecyListManager : ManagerBase<ProphecyListController>
    {
        
        /// <summary>
        /// Created by CreatePullDown at the end of Initialize, so it is null before then.
        /// </summary>
        public Academy.Common.PulldownButton pulldown_button { get; private set; }

		// 表示ページの最大数
		public const int MaxPageCount = 4;
		//表示するスクロールアイテム最大数
		public const int MaxScrollItem = 5;
		//スクロールアイテムの大きさ
		public const float ScrollCellHeight = 240.0f;
		//並び替え項目数
		private const int SORT_ITEM_MAX = 4;

        //予言一覧リストプレハブ
        [SerializeField]
        private Transform prophecy_object_prefab_ = null;
        /// <summary>
        /// Transforms handed back to the pool by DespownProphecyListPrefab; the matching CreateList
        /// and SortData methods empty it before a page is refilled.
        /// </summary>
        private List<Transform> prophecy_trans_list_ = new List<Transform>();
        /// <summary>
        /// Item buttons of page 0, appended by AddProphecyObject while the page is built; the list
        /// is allocated in Initialize.
        /// </summary>
        private List<ProphecyListButton> prophecy_object_list_;

        //回答待ち一覧リストプレハブ
        [SerializeField]
        private Transform prophecy_wait_obj_prefab_ = null;
        /// <summary>
        /// Same role as prophecy_trans_list_ for the awaiting-answer page (index 1).
        /// </summary>
        private List<Transform> prophecy_wait_trans_list_ = new List<Transform>();
        private List<ProphecyWaitListButton> prophecy_wait_object_list_;

        //回答済一覧リストプレハブ
        [SerializeField]
        private Transform prophecy_old_obj_prefab_ = null;
        private List<Transform> prophecy_old_trans_list_ = new List<Transform>();
        private List<ProphecyOldListButton> prophecy_old_object_list_;

       //解説待ち一覧リストプレハブ
        [SerializeField]
        private Transform prophecy_que_obj_prefab_ = null;
        private List<Transform> prophecy_que_trans_list_ = new List<Transform>();
        private List<ProphecyQueListButton> prophecy_que_object_list_;


        //スクロールバー・矢印・各ページ
		[SerializeField] private Transform scrolll_bar_prefab_;
		[SerializeField] private UISprite arrow_up_;
		[SerializeField] private UISprite arrow_down_;
        [SerializeField] private GameObject[]prediction_obj_list_;
        /// <summary>
        /// One entry per page, indexed like PredictionType; list_trans_ comes from the inspector,
        /// while the scroll manager and scrollbar fields are filled in by CreateScrollManager.
        /// </summary>
        [SerializeField] private PredictionParams[] prediction_params_ = new PredictionParams[MaxPageCount];
        
        /// <summary>
        /// Local position given to each page's scrollbar after it is parented under that page's
        /// list_trans_.
        /// </summary>
        private Vector3 progress_pos_ = new Vector3(305,-29,0); 
        // クラス
        [System.Serializable]
        private class PredictionParams
        {
            /// <summary>
            /// Page root; OnCenter compares its GameObject with the centered object to work out
            /// which page is showing.
            /// </summary>
            public Transform list_trans_;
            [Tooltip("プログラムでセット")]
            public UIScrollManager ui_scroll_manager_;
            [Tooltip("プログラムでセット")]
            public UIProgressBar progress_bar_;
            [Tooltip("プログラムでセット")]
            public Transform progress_bar_trans_;
        }
        
        [SerializeField]
        private PageNumList page_num_list_ = null;

        //ページングクラスPrefab
        [SerializeField]
        private UICenterOnChild center_child_ = null;
        /// <summary>
        /// Index of the page now shown (0 to 3); CheckArrowSprite and HeaderTitleSet read it, and
        /// OnCenter, the arrow buttons and ReturnDiplayScroll write it.
        /// </summary>
        private int page_count_ = 0;

         //お知らせ参照
        private WebViewController webViewObject;
        
        //予言が無い時に表示するオブジェクト
        [SerializeField]
        private GameObject[] non_prophecy_text_obj_ = null;

        //Webページボタン
        [SerializeField]
        private Academy.UI.ButtonTemplate more_old_prophecy_button_ = null;
        
        //ローディングアイコン
        [SerializeField]
        private GameObject[] loading_icon_list_ = null;
        [SerializeField] UIScrollView scroll_view_ = null;

        //プルダウンボタンPrefab
        [SerializeField]
        private Academy.Common.PulldownButton pulldown_button_prefab_ = null;

        /// <summary>
        /// Value order matches the page index, so NowList is page 0 and QueList is page 3.
        /// </summary>
        public enum PredictionType{
            NowList,
            WaitList,
            OldList,
            QueList
        }
        
        //予言並び替えタイプ
        ProphecyListController.SortType sort_type_;
        
        /// <summary>
        /// Starts empty so the loop in Update does nothing until Initialize replaces it with one
        /// ProphecyListScroll per page.
        /// </summary>
        private ProphecyListScroll[] scroll_list_ = new ProphecyListScroll[0];

		/// <summary>
		/// Stays false until OnEnableScroll; the onFinished handler copies it into
		/// scroll_view_.enabled, so pager dragging is only switched back on after that call.
		/// </summary>
		private bool enable_scroll_ = false;
        /// <summary>
        /// PlayerPrefs key under which the chosen sort type is kept as an int between sessions.
        /// </summary>
        public const string SaveKeyProphecySort = "PROPHECY_SORT";

        /// <summary>
        /// Order matters here: the scroll managers must exist before the Create*ScrollItem calls
        /// read them from prediction_params_, scroll_list_ must be allocated before those calls
        /// fill it, and sort_type_ must be loaded before CreatePullDown picks its starting label.
        /// </summary>
        public override void Initialize( ProphecyListController controller )
        {
			//予言回数報酬受け取り遷移以外の場合には、選択している予言の情報を初期化
			if( GameSystem.scene_manager.before_scene_id != 9 )
			{
				// Clears the remembered selection, so ReturnDiplayScroll and
				// ReturnDisplayScrollItem later have no page or item to jump back to.
				AppGameData.temporary.select_prophecy_data = null;
			}
			
            // Runs before the steps that use scene_controller_ for pooling and callbacks.
            base.Initialize( controller );

            //リストの親を指定
            prophecy_object_list_ = new List<ProphecyListButton>();
            prophecy_wait_object_list_ = new List<ProphecyWaitListButton>();
            prophecy_old_object_list_ = new List<ProphecyOldListButton>();
            prophecy_que_object_list_ = new List<ProphecyQueListButton>();

            //予言オブジェクトのプール作成
            var prophecy_pool = new PathologicalGames.PrefabPool( prophecy_object_prefab_ );
            // Registers pools for the current and awaiting-answer item prefabs with the
            // controller.
            controller.PrefabPoolCreate(prophecy_pool);
            var wait_prophecy_pool = new PathologicalGames.PrefabPool( prophecy_wait_obj_prefab_ );
            controller.PrefabPoolCreate( wait_prophecy_pool );
            
            //スクロールマネージャ生成
            CreateScrollManager();

            // ページ番号上限設定
            page_num_list_.Initialize( MaxPageCount );
            // Starts the page indicator on page 0 with the left/right arrows inactive until
            // OnEnableScroll hands them the handlers.
            page_num_list_.SetPageNum( 0, false );
            // 一旦左右の矢印を無効化
            page_num_list_.SetArrowDelegate( null, null );
            //現在地インデックスの設定
            page_count_ = 0;
            //表示が中心に来た時のイベント設定
            center_child_.onCenter = OnCenter;
            //アニメーション終了時イベント設定
			center_child_.onFinished = ()=>
			{
	            // Fires after each centering animation, so a page change triggered by the arrows
	            // (which disable scroll_view_) gets dragging back only if OnEnableScroll has been
	            // called.
	            scroll_view_.enabled = enable_scroll_;
			};

            // Four slots, filled by index in the four Create*ScrollItem calls that follow.
            scroll_list_ = new ProphecyListScroll[MaxPageCount];				
			
            //回答待ち一覧
            CreateWaitScrollItem();
            //予言一覧作成
            CreateNowScrollItem();
            //回答済み一覧作成
            CreateOldScrollItem();
            //解説待ち一覧作成
            CreateQueScrollItem();
            
            // データと連携した処理
            AppGameData.temporary.prophecy_list_sort_type = LoadProphecySort();
            // The loaded value is kept both in the shared temporary data and locally;
            // CreatePullDown reads the local copy.
            sort_type_ = AppGameData.temporary.prophecy_list_sort_type;
            more_old_prophecy_button_.SetDelegate( MoreOldProphecyButton );
            // The pager cannot be dragged until OnEnableScroll runs.
            scroll_view_.enabled = false; 
            // Called with no argument, so the target page comes from the remembered selection, if
            // any.
            ReturnDiplayScroll();
            // Must come after sort_type_ is set, because the starting label is derived from it.
            CreatePullDown();
        }
        
        // スクロールマネージャのドラッグスクロール有効化
        public void OnEnableScroll()
        {
            // 左右の矢印を有効化
            page_num_list_.SetArrowDelegate(LeftArrowButton, RightArrowButton);
			// Recorded so the onFinished handler restores dragging after later page animations as
			// well.
			enable_scroll_ = true;
            scroll_view_.enabled = true;
        }

      /// <summary>
      /// Puts the item under page 0's grid and records it; the other Add methods do the same for
      /// pages 1, 2 and 3.
      /// </summary>
      public void AddProphecyObject( ProphecyListButton in_object ){
            prediction_params_[0].ui_scroll_manager_.ui_grid.AddChild(in_object.transform);
            prophecy_object_list_.Add( in_object );
        }

        public void AddProphecyWaitObject( ProphecyWaitListButton in_object ){
            prediction_params_[1].ui_scroll_manager_.ui_grid.AddChild(in_object.transform);
            prophecy_wait_object_list_.Add( in_object );
        }

        public void AddProphecyOldObject( ProphecyOldListButton in_object ){
            prediction_params_[2].ui_scroll_manager_.ui_grid.AddChild(in_object.transform);
            prophecy_old_object_list_.Add( in_object );
        }

        public void AddProphecyQueObject( ProphecyQueListButton in_object ){
            prediction_params_[3].ui_scroll_manager_.ui_grid.AddChild(in_object.transform);
            prophecy_que_object_list_.Add( in_object );
        }

        //予言一覧作成
        private void CreateNowScrollItem()
        {
            // リスト定義
            scroll_list_[0] = new ProphecyListScroll();
            // Binds page 0's ProphecyListScroll to the NowList type and that page's inner scroll
            // view.
            scroll_list_[0].Initialize(PredictionType.NowList, prediction_params_[0].ui_scroll_manager_.ui_scrolle_view);
			
            // Only MaxScrollItem (5) item objects are made per page whatever the data size;
            // SetScrollParam later fills them with data.
            for (int i = 0; i < MaxScrollItem; ++i) {
                Transform obj = scene_controller_.PoolObjectCreate( prophecy_object_prefab_ );
                ProphecyListButton script = obj.GetComponent<ProphecyListButton>();
                // Each item reports chat button taps to the controller, and knows both its own
                // page's scroll view and the outer pager view.
                script.SetChatButton( scene_controller_.OnClickChatButton );
                script.SetScrollView( prediction_params_[0].ui_scroll_manager_.ui_scrolle_view );
                script.SetParentScrollView( scroll_view_ );
                AddProphecyObject( script );

                scroll_list_[0].AddItem( obj, script );
            }

            // 上記の設定でスクロールマネージャの設定が完了するため中央検知を切る
            prediction_params_[0].ui_scroll_manager_.ui_center.enabled = false;
        }
        
        //回答待ち一覧作成
        private void CreateWaitScrollItem()
        {
            // リスト定義
            scroll_list_[1] = new ProphecyListScroll();
            scroll_list_[1].Initialize(PredictionType.WaitList, prediction_params_[1].ui_scroll_manager_.ui_scrolle_view);

            for (int i = 0; i < MaxScrollItem; ++i) {
                Transform obj = scene_controller_.PoolObjectCreate( prophecy_wait_obj_prefab_ );
                ProphecyWaitListButton script = obj.GetComponent<ProphecyWaitListButton>();
                script.SetChatButton( scene_controller_.OnClickChatButton );
                script.SetScrollView( prediction_params_[1].ui_scroll_manager_.ui_scrolle_view );
                script.SetParentScrollView( scroll_view_ );
                AddProphecyWaitObject( script );

                scroll_list_[1].AddItem( obj, script );
            }

            // 上記の設定でスクロールマネージャの設定が完了するため中央検知を切る
            prediction_params_[1].ui_scroll_manager_.ui_center.enabled = false;
        }

        // 回答済み予言一覧作成
        private void CreateOldScrollItem()
        {
            // リスト定義
            scroll_list_[2] = new ProphecyListScroll();
            scroll_list_[2].Initialize(PredictionType.OldList, prediction_params_[2].ui_scroll_manager_.ui_scrolle_view);
			
            for (int i = 0; i < MaxScrollItem; ++i) {
                Transform obj = scene_controller_.PoolObjectCreate( prophecy_old_obj_prefab_ );
                ProphecyOldListButton script = obj.GetComponent<ProphecyOldListButton>();
                script.SetChatButton( scene_controller_.OnClickChatButton );
                script.SetScrollView( prediction_params_[2].ui_scroll_manager_.ui_scrolle_view );
                script.SetParentScrollView( scroll_view_ );
                AddProphecyOldObject( script );

                scroll_list_[2].AddItem( obj, script );
            }

            // 上記の設定でスクロールマネージャの設定が完了するため中央検知を切る
            prediction_params_[2].ui_scroll_manager_.ui_center.enabled = false;
        }
        
        //解説待ち予言一覧作成
        private void CreateQueScrollItem()
        {
            // リスト定義
            scroll_list_[3] = new ProphecyListScroll();
            scroll_list_[3].Initialize(PredictionType.QueList, prediction_params_[3].ui_scroll_manager_.ui_scrolle_view);
			
            for (int i = 0; i < MaxScrollItem; ++i) {
                Transform obj = scene_controller_.PoolObjectCreate( prophecy_que_obj_prefab_ );
                ProphecyQueListButton script = obj.GetComponent<ProphecyQueListButton>();
                script.SetChatButton( scene_controller_.OnClickChatButton );
                script.SetScrollView( prediction_params_[3].ui_scroll_manager_.ui_scrolle_view );
                script.SetParentScrollView( scroll_view_ );
                AddProphecyQueObject( script );

                scroll_list_[3].AddItem( obj, script );
            }

            // 上記の設定でスクロールマネージャの設定が完了するため中央検知を切る
            prediction_params_[3].ui_scroll_manager_.ui_center.enabled = false;
        }

        // 選択ページまで戻る
        public void ReturnDiplayScroll( int view_page = -1 )
        {
            // 選択ページへ移動
            if (view_page == -1)
            {
				
				// With no explicit page, the selected prophecy's answer_list_type decides; with no
				// selection view_page stays -1 and nothing moves.
				if( AppGameData.temporary.select_prophecy_data != null )
					view_page = AppGameData.temporary.select_prophecy_data.answer_list_type;
            }
            // Only pages 1 to 3 move the pager; page 0, -1 and any other value leave it where it
            // is, which is page 0 after Initialize.
            switch (view_page)
            {
				
            case 1:
            case 2:
            case 3:
			    // The current spring strength is saved so it can be put back once the centering
			    // call is done.
			    float strength = center_child_.springStrength;
				// The centering move started just below uses this much stiffer spring; later
				// swipes use the saved value again.
				center_child_.springStrength = 1000.0f;
				page_count_ = view_page;
                page_num_list_.SetPageNum( view_page, false );
                center_child_.CenterOn( prediction_obj_list_[view_page].transform );
                HeaderTitleSet();
				// Restored here so normal page swipes keep their usual feel.
				center_child_.springStrength = strength;
				
                break;
            }


        }

        
        // 作成したスクロールアイテムにデータを代入 API取得後の処理
        public void ReturnDisplayScrollItem(List<PredictionData> now_data,List<AnswerWaitDataList> wait_data,List<OldAnswerDataList> old_data,List<QueAnswerDataList> que_data)
        {
            // 選択中の予言IDでスクロールアイテムを検索し、見つかったらその位置へスクロールする
            int target_index = -1;
            // Stays -1 when nothing is selected, which makes both the item centering and the page
            // move below skip.
            int answer_type = -1;
			// Looks up the selected id in the list for its page; a null list or an id not found
			// leaves target_index at -1.
			if( AppGameData.temporary.select_prophecy_data != null )
			{
				answer_type = AppGameData.temporary.select_prophecy_data.answer_list_type;
				switch(AppGameData.temporary.select_prophecy_data.answer_list_type)
				{
					// Example: answer_list_type 0 with a selected index equal to the id of the
					// third entry in now_data gives target_index 2.
					case 0: if(now_data != null){target_index = now_data.FindIndex(a => a.id == AppGameData.temporary.select_prophecy_data.index);}break;
					case 1: if(wait_data != null){target_index = wait_data.FindIndex(a => a.id == AppGameData.temporary.select_prophecy_data.index);}break;
					case 2: if(old_data != null){target_index = old_data.FindIndex(a => a.id == AppGameData.temporary.select_prophecy_data.index);}break;
					case 3: if(que_data != null){target_index = que_data.FindIndex(a => a.id == AppGameData.temporary.select_prophecy_data.index);}break;
				}        
			}
            // The item is centered only when it was found; the page move below still happens
            // whenever a selection exists.
            if(target_index >= 0 && answer_type >= 0)
            {
                // Uses the center helper of the selected page's scroll manager and the item
                // position within that page.
                scroll_list_[answer_type].CenterOnScrollItem( target_index, prediction_params_[answer_type].ui_scroll_manager_.ui_center ,true);
            }
            // Example: selection of type 2 whose id sits at position 4 in old_data centers item 4
            // on the answered page, then this call brings the pager to page 2.
            ReturnDiplayScroll(answer_type);
        }


        // 一覧表示アイテム生成
        public void CreateList( List<PredictionData> in_data, long server_time, List<PredictionChatBoardRanking.BoardRank> chat_rank_list)
        {
            // Sets the chat ranking before the data so the items can use both when SetScrollParam
            // fills them.
            prophecy_trans_list_.Clear();
            scroll_list_[0].SetChatRank(chat_rank_list);
            scroll_list_[0].SetScrollParam(in_data, server_time);
        }
        // 回答待ち一覧表示アイテム生成
        public void WaitCreateList( List<AnswerWaitDataList> in_data, long server_time, List<PredictionChatBoardRanking.BoardRank> chat_rank_list)
        {
            // Same steps as CreateList for page 1.
            prophecy_wait_trans_list_.Clear();
            scroll_list_[1].SetChatRank(chat_rank_list);
            scroll_list_[1].SetScrollParam(in_data, server_time);           
        }
        // 回答済み予言一覧表示アイテム生成
        public void OldCreateList( List<OldAnswerDataList> in_data, long server_time, List<PredictionChatBoardRanking.BoardRank> chat_rank_list)
        {
            // Same steps as CreateList for page 2, followed by placing the More button below the
            // last entry.
            prophecy_old_trans_list_.Clear();
            scroll_list_[2].SetChatRank(chat_rank_list);
            scroll_list_[2].SetScrollParam(in_data, server_time);
            
            //Moreボタンを最下部に移動させる
            int last_id = in_data == null ? 0 : Mathf.Max( 0, in_data.Count - 1 );

            // Moves the button after the item objects in the sibling order.
            more_old_prophecy_button_.transform.SetAsLastSibling();
            // Places the button 80 units above the slot after the last entry; with 3 entries
            // last_id is 2 and CalcItemPosiY(3) is used, while an empty or null list gives last_id
            // 0 and CalcItemPosiY(1).
            more_old_prophecy_button_.transform.localPosition = new Vector3( more_old_prophecy_button_.transform.localPosition.x, scroll_list_[2].CalcItemPosiY( last_id +1 ) + 80.0f, more_old_prophecy_button_.transform.localPosition.z );
            // Resets the answered page's scroll view once both the items and the button are in
            // place.
            prediction_params_[2].ui_scroll_manager_.ui_scrolle_view.ResetPosition();

        }
        // 解説待ち一覧表示アイテム生成
        public void QueCreateList(List<QueAnswerDataList> in_data, long server_time, List<PredictionChatBoardRanking.BoardRank> chat_rank_list)
        {
            // Fills page 3 with its ranking and data.
            prophecy_old_trans_list_.Clear();
            scroll_list_[3].SetChatRank(chat_rank_list);
            scroll_list_[3].SetScrollParam(in_data, server_time);          
        }


        // ランキングデータセット
        public void SetBoardData(Dictionary<string, int> data)
        {
            // The same ranking dictionary is passed to all four pages.
            scroll_list_[0].SetBoardData( data );
            scroll_list_[1].SetBoardData( data );
            scroll_list_[2].SetBoardData( data );
            scroll_list_[3].SetBoardData( data );
		}


        // 予言一件もなしのテキスト表示
        public void NonProphecyTextActive( Academy.Common.GameData.ProphecyListType type, bool active )
        {
            // The enum value is used as the array index, so non_prophecy_text_obj_ must be ordered
            // to match ProphecyListType.
            non_prophecy_text_obj_[ (int)type ].SetActive( active );
        }

        /// <summary>
        /// ローディングアイコンの表示状態設定
        /// </summary>
        /// <param name="type"></param>
        /// <param name="active"></param>
        public void SetActiveLoadingIcon( Academy.Common.GameData.ProphecyListType type, bool active )
        {
            // Indexed by the enum value in the same way as non_prophecy_text_obj_.
            loading_icon_list_[(int)type].SetActive( active );
        }
        /// <summary>
        /// 全ページのローディング表示
        /// </summary>
        /// <param name="active"></param>
        public void SetActiveAllLoadingIcon( bool active )
        {
            // Shows or hides every page's icon at once, for example while the lists are being
            // requested.
            foreach( var loading_icon in loading_icon_list_ )
            {
                loading_icon.SetActive( active );
            }
        }


        // ソート完了時、生成している予言オブジェクトを更新後の並び順に配置する
        public void ProphecySortData( List<PredictionData> in_data, long server_time )
        {
            // After the controller re-sorts, page 0's items are refilled in the new order and its
            // scroll position is reset by the page's scroll manager.
            prophecy_trans_list_.Clear();
            scroll_list_[0].SetScrollParam(in_data, server_time);
            // The sort methods below repeat these steps for pages 1, 2 and 3.
            prediction_params_[0].ui_scroll_manager_.ResetPosition();            
        }
        public void WaitProphecySortData(List<AnswerWaitDataList> in_data, long server_time)
        {
            prophecy_wait_trans_list_.Clear();
            scroll_list_[1].SetScrollParam(in_data, server_time);
            prediction_params_[1].ui_scroll_manager_.ResetPosition();            
        }
        public void OldProphecySortData(List<OldAnswerDataList> in_data, long server_time)
        {
            prophecy_old_trans_list_.Clear();
            scroll_list_[2].SetScrollParam(in_data, server_time);
            prediction_params_[2].ui_scroll_manager_.ResetPosition();            
        }
        public void QueProphecySortData(List<QueAnswerDataList> in_data, long server_time)
        {
            prophecy_que_trans_list_.Clear();
            scroll_list_[3].SetScrollParam(in_data, server_time);
            prediction_params_[3].ui_scroll_manager_.ResetPosition();            
        }

        // 生成したオブジェクトをすべて削除する
        public void DespownProphecyListPrefab(){

            // Returns each recorded transform to the pool through the controller.
            for( int i = 0; i < prophecy_trans_list_.Count; ++i )
            {
                scene_controller_.PoolDespown( prophecy_trans_list_[i] );
            }        
            for( int i = 0; i < prophecy_wait_trans_list_.Count; ++i )
            {
                scene_controller_.PoolDespown( prophecy_wait_trans_list_[i] );
            }
             for( int i = 0; i < prophecy_old_trans_list_.Count; ++i )
            {
                scene_controller_.PoolDespown( prophecy_old_trans_list_[i] );
            }  
        }

        /// <summary>
        /// Each frame every page's list is updated, not only the visible one, then the arrows are
        /// refreshed for the current page.
        /// </summary>
        void Update()
        {
            foreach(var list in scroll_list_)
            {
                list.UpdateScroll();
            }

            // Reads the scrollbar of the page given by page_count_.
            CheckArrowSprite();
        }
        //スクロールバーの位置に応じた矢印の表示切り替え
        void CheckArrowSprite()
        {
            // Does nothing until the current page has a scroll manager, scroll view and vertical
            // scrollbar.
            if( prediction_params_[page_count_].ui_scroll_manager_ == null     ||
                prediction_params_[page_count_].ui_scroll_manager_.ui_scrolle_view == null ||
                prediction_params_[page_count_].ui_scroll_manager_.ui_scrolle_view.verticalScrollBar == null )
            {
                return;
            }
            // The up arrow hides at scrollbar value 0 or below, or when the scrollbar is fully
            // transparent; activeSelf is checked so SetActive only runs on a real change.
            if( prediction_params_[page_count_].ui_scroll_manager_.ui_scrolle_view.verticalScrollBar.value <= 0.0f ||
                prediction_params_[page_count_].ui_scroll_manager_.ui_scrolle_view.verticalScrollBar.alpha   <= 0.0f  )
            {
                if( arrow_up_.cachedGameObject.activeSelf )
                {
                    arrow_up_.cachedGameObject.SetActive( false );
                }
            }
            else
            {
                if( arrow_up_.cachedGameObject.activeSelf == false )
                {
                    arrow_up_.cachedGameObject.SetActive( true );
                }
            }

            // The down arrow hides at value 1 or above, or at zero alpha; so a scrollbar at value
            // 0.5 with visible alpha shows both arrows.
            if( prediction_params_[page_count_].ui_scroll_manager_.ui_scrolle_view.verticalScrollBar.value >= 1.0f ||
                prediction_params_[page_count_].ui_scroll_manager_.ui_scrolle_view.verticalScrollBar.alpha  <= 0.0f  )
            {
                if( arrow_down_.cachedGameObject.activeSelf )
                {
                    arrow_down_.cachedGameObject.SetActive( false );
                }
            }
            else
            {
                if( arrow_down_.cachedGameObject.activeSelf == false )
                {
                    arrow_down_.cachedGameObject.SetActive( true );
                }
            }            
        }
        // スクロールマネージャ生成
        private void CreateScrollManager()
        {
            // Runs once per page in index order and assumes prediction_params_ and
            // prediction_obj_list_ each have at least MaxPageCount entries.
            PredictionParams prediction_param = null;
            for( int page_id = 0; page_id < MaxPageCount; page_id++ )
            {
                // ページ設定をセット
                prediction_param = prediction_params_[page_id];
                // スクロールマネージャ生成
                prediction_param.ui_scroll_manager_ = prediction_obj_list_[page_id].AddComponent<UIScrollManager>();
                // The component is added at runtime, so it is initialized before its panel, center
                // and scroll view members are used.
                prediction_param.ui_scroll_manager_.Initialize();
                prediction_param.ui_scroll_manager_.ui_panel.depth = 3;
                prediction_param.ui_scroll_manager_.ui_panel.clipping = UIDrawCall.Clipping.SoftClip;
                // Clip rect of 608 by 685 centered 31 units below the page origin; the drag
                // collider below uses the same size and center.
                prediction_param.ui_scroll_manager_.ui_panel.SetRect(0,-31, 608,685);                
                prediction_param.ui_scroll_manager_.ui_center.Recenter();
                
                // A page whose items fit inside the clip area cannot be dragged.
                prediction_param.ui_scroll_manager_.ui_scrolle_view.disableDragIfFits = true;
                
                //Moreボタンの判定領域をスクロールビューに合わせる
                if( page_id == 2 )
                {
                   // On the answered page the More button's drag component is pointed at that
                   // page's scroll view, so dragging on the button scrolls the list.
                   var drag_view = more_old_prophecy_button_.GetComponent<UIDragScrollView>();
                   if( drag_view != null )
                   {
                       drag_view.scrollView = prediction_params_[2].ui_scroll_manager_.ui_scrolle_view;
                   }
                }

                // パネルのPivotを左上に( UIPanel設定値) 
                if( page_id == 0 )
                {
                    // Both branches set a zero clip offset.
                    prediction_param.ui_scroll_manager_.ui_panel.clipOffset = Vector2.zero;
                }
                else
                {
                    prediction_param.ui_scroll_manager_.ui_panel.clipOffset = Vector2.zero;
                }
                //ソフトクリッピングマスク場の設定
                prediction_param.ui_scroll_manager_.ui_panel.clipSoftness = new Vector2( 0.0f, 20.0f );

                // グリッドの並び方向ではなく、スクロールビューの方向
                prediction_param.ui_scroll_manager_.SetGridArrangement(UIGrid.Arrangement.Vertical);
                // スクロールする方向
                prediction_param.ui_scroll_manager_.SetScrollViewMovement(UIScrollView.Movement.Vertical);
                // The cell height is applied only when a UIGrid sits on the same object as the
                // scroll manager.
                UIGrid grid = prediction_param.ui_scroll_manager_.GetComponent<UIGrid>();
                if( grid != null ){
                    grid.cellHeight = ScrollCellHeight;
                }

                //スクロールバー生成
                prediction_param.progress_bar_trans_ = scene_controller_.PoolObjectCreate( scrolll_bar_prefab_ );
                // The scrollbar comes from the pool, is parented under the page root and becomes
                // the scroll manager's vertical scrollbar.
                prediction_param.progress_bar_ = prediction_param.progress_bar_trans_.GetComponent<UIProgressBar>();
                prediction_param.progress_bar_trans_.SetParent(prediction_param.list_trans_);
                prediction_param.ui_scroll_manager_.SetVerticalScrollBar(prediction_param.progress_bar_ , 30 );
                // The position is set after SetParent, so it is relative to the page root.
                prediction_param.progress_bar_trans_.localPosition = progress_pos_;
                
                //ドラッギング感知用空オブジェクトを追加
                GameObject panel_drag_obj = new GameObject( "DragObj" );
                // The empty object carries a collider matching the clip area, so drags anywhere on
                // the page reach the page's scroll view.
                panel_drag_obj.transform.SetParent( prediction_param.list_trans_ , false );
                BoxCollider drag_collider = panel_drag_obj.AddComponent<BoxCollider>();
                drag_collider.size = new Vector3( 608.0f, 685.0f, 1.0f );
                drag_collider.center = new Vector3( 0.0f, -31.0f, 0.0f );
                // The drag handler knows both the page's view and the outer pager view.
                Academy.UI.CustomDragScrollView drag_scroll = panel_drag_obj.AddComponent<Academy.UI.CustomDragScrollView>();
                drag_scroll.scrollView = prediction_param.ui_scroll_manager_.ui_scrolle_view;
                drag_scroll.SetParentScrollView( scroll_view_ );

                // 各オブジェクトの表示設定、Addで個別に生成した場合必要
                prediction_param.ui_scroll_manager_.SetupScrollBar();
            }
        }


        // 中央検知
        private void OnCenter( GameObject center_obj )
        {
            // 現在地情報更新
            for( int i=0; i<prediction_params_.Length; i++ )
            {
                // Finds the page whose root is now centered; if none matches, the page index and
                // header stay as they were.
                if( prediction_params_[i].list_trans_.gameObject == center_obj )
                {
                    page_count_ = i;
                    page_num_list_.SetPageNum( page_count_, false );
					

                    HeaderTitleSet();
                    break;
                }
            }
        }


        //予言一覧左矢印ボタン
        private void LeftArrowButton( int flag )
        {
            // Pager dragging is off during the move and comes back through the onFinished handler.
            scroll_view_.enabled = false; 

            // Steps one page left and centers the pager on that page's object.
            --page_count_;
            page_num_list_.SetPageNum( page_count_, false );
            center_child_.CenterOn( prediction_obj_list_[page_count_].transform );
            HeaderTitleSet();
			
        }
        //予言一覧右矢印ボタン
        private void RightArrowButton( int flag )
        {
            scroll_view_.enabled = false; 

            // Steps one page right, mirroring LeftArrowButton.
            ++page_count_;
            page_num_list_.SetPageNum( page_count_, false );
            center_child_.CenterOn( prediction_obj_list_[page_count_].transform );
            HeaderTitleSet();
        }

        /// <summary>
        /// Stores the new sort type in the shared temporary data, locally and in PlayerPrefs, then
        /// asks the controller to re-sort all four lists.
        /// </summary>
        private void SortChangeButton( ProphecyListController.SortType in_type )
        {                   
            AppGameData.temporary.prophecy_list_sort_type = in_type;
            sort_type_ = AppGameData.temporary.prophecy_list_sort_type;
			        SaveProphecySort( sort_type_ );

            // The controller's sort methods are expected to call back into ProphecySortData and
            // its siblings with the reordered data.
            scene_controller_.SortPredictionData( sort_type_, true );
            scene_controller_.SortWaitPredictionData( sort_type_, true );
            scene_controller_.SortOldPredictionData( sort_type_, true );
            scene_controller_.SortQuePredictionData( sort_type_, true );
		}
        
        /// <summary>
        /// Updates the header title and launcher information for page_count_; any index outside 0
        /// to 3 changes nothing.
        /// </summary>
        void HeaderTitleSet()
        {
            // All four cases put the down arrow at the same position; only the title and launcher
            // page differ.
            switch( page_count_ )
            {
                case 0://予言リスト
                    GameSystem.header.PageTitleIdSet( Header.Header.PageTitle.PropecyList );
                    arrow_down_.transform.localPosition = new Vector3( 0.0f, -365.0f, 0.0f );
                    GameSystem.launcher.ChangeLauncherInformation( Launcher.Launcher.InfomationPage.ProphecyTest, null );
                    break;
                
                case 1://回答待ち一覧
                    GameSystem.header.PageTitleIdSet( Header.Header.PageTitle.AnswerList );
                    arrow_down_.transform.localPosition = new Vector3( 0.0f, -365.0f, 0.0f );
                    GameSystem.launcher.ChangeLauncherInformation( Launcher.Launcher.InfomationPage.CheckAnswerList, null );
                    break;
                
                case 2://回答後一覧
                    GameSystem.header.PageTitleIdSet( Header.Header.PageTitle.PastProblem );
                    arrow_down_.transform.localPosition = new Vector3( 0.0f, -365.0f, 0.0f );
                    GameSystem.launcher.ChangeLauncherInformation( Launcher.Launcher.InfomationPage.OldQuestionList, null );
                    break;
                    
                case 3://解説待ち一覧
                    GameSystem.header.PageTitleIdSet( Header.Header.PageTitle.PropecyQue );
                    arrow_down_.transform.localPosition = new Vector3( 0.0f, -365.0f, 0.0f );
                    GameSystem.launcher.ChangeLauncherInformation( Launcher.Launcher.InfomationPage.OldQuestionList, null );
                    break;
            }
        }

        /// <summary>
        /// The URL lookup and display run inside the callback passed to the log connection, not
        /// directly on the button press.
        /// </summary>
        void MoreOldProphecyButton( int flag )
        {
            scene_controller_.cs_log_controller.CsLogConnectionStart( () =>
            {
                //URL解析
                var url = URLList.GetUrl( "MoreOldProphecy" );
                // The URL entry named "MoreOldProphecy" decides both the address and how it is
                // shown.
                string format_url = url.GetURL();
                //表示方法取得
                if( url.GetViewType() == URL.ViewType.Browser )
                {
                    // The browser view type opens the address outside the app; any other type uses
                    // an in-app web view.
                    Application.OpenURL( format_url );
                }
                else
                {
                    CreateNoticeWebView( format_url );
                }
            }, 74);
        }

        /// <summary>
        /// WebView生成
        /// </summary>
        void CreateNoticeWebView( string url )
        {
            // The created web view is kept in webViewObject until it is closed.
            webViewObject = GameSystem.CreateWebView();
            // Closing the view calls CloseWebView, which deletes it and clears the field.
            webViewObject.close_call_back = ( )=>{
                CloseWebView();
            };

            // The flags are passed unchanged to the web view's Init.
            webViewObject.Init( true, (System.Action)null, true, false );
            webViewObject.LoadURL( url );
            webViewObject.Draw( true );
        }
        /// <summary>
        /// WebView閉じる
        /// </summary>
        void CloseWebView()
        {
            // The system-wide web view is deleted before the reference is dropped.
            GameSystem.DeleteWebView();
            webViewObject = null;
        }
        
        /// <summary>
        /// Builds the sort pulldown under this manager with SORT_ITEM_MAX image items and hooks its
        /// selection callback.
        /// </summary>
        void CreatePullDown()
        {
            // Instantiated from the prefab, then parented and placed at a fixed local position.
            pulldown_button = Instantiate(pulldown_button_prefab_) ;
            var tf = pulldown_button.transform;
            tf.parent = transform;
            tf.localScale = Vector3.one;
            tf.localPosition = new Vector3(235,348,0);
            
            //ボタンサイズ指定
            var itemInfo = new PulldownButton.ItemInfo ();
            // Size of each pulldown item.
            itemInfo.width = 98;
            itemInfo.height = 40;
            pulldown_button.setItemInfo (itemInfo);
    
            //項目画像
            List<PulldownButton.ImageInfo> imageInfos = new List<PulldownButton.ImageInfo> ();
            // One empty ImageInfo per sort item; the next loop fills them in.
            int num = SORT_ITEM_MAX;
            for ( int i = 0; i < num; i++ )
            {
                imageInfos.Add (new PulldownButton.ImageInfo ());
            }
            for ( int i = 0; i < imageInfos.Count; i++ )
            {
                imageInfos[i].atlas_ = "ProphecyList";
                // Sprite names use a two-digit index, so i = 2 gives "prophecytest_sort_02".
                imageInfos[i].sprite_name_ = "prophecytest_sort_" + i.ToString ("D2");
                // Item ids start at 1 while sprite indexes start at 0, so the item with id 3 shows
                // sprite 02.
                imageInfos[i].id_ = i + 1;
            }
            // The images are handed over as an array once all are set.
            pulldown_button.setListImages (imageInfos.ToArray ());
    
            // 初期ラベル
            int init_label = sort_type_ == ProphecyListController. SortType.None ? 0 : (int)sort_type_ - 1 ;
            // The starting label uses sprite index sort type minus 1, so a saved sort type 3 shows
            // "prophecytest_sort_02", the same sprite as the item with id 3; None shows sprite 00.
            PulldownButton.ImageInfo button_Label = new PulldownButton.ImageInfo ();
            button_Label.atlas_ = "ProphecyList";
            button_Label.sprite_name_ = "prophecytest_sort_" + init_label.ToString ("D2");
            pulldown_button.setButtonLabelImage (button_Label);
    
            // コールバック
            pulldown_button.init	(( int in_index ) =>
                                        {                   
                                            // 項目変更処理
                                            if( (int)sort_type_ == in_index ){ return; }
                                            // The selected index is cast straight to SortType;
                                            // choosing the index that matches the current sort
                                            // returns early, so nothing is re-sorted.
                                            sort_type_ = (ProphecyListController.SortType)in_index;
                                            // The new value is written to PlayerPrefs so
                                            // LoadProphecySort returns it next time.
                                            SaveProphecySort( sort_type_ );
                                            // Passes the new type on to re-sort all four lists.
                                            SortChangeButton( sort_type_ );
                                        }
                                        , ( int in_index ) =>
                                        {
                                        }
            );
        }
		
		/// <summary>
		/// Stores the enum as its int value under SaveKeyProphecySort.
		/// </summary>
		public void SaveProphecySort( ProphecyListController.SortType sort_type )
		{
			// Overwrites any earlier saved value.
			PlayerPrefs.SetInt( SaveKeyProphecySort, (int)sort_type );
		}
		
		/// <summary>
		/// Reads back the value written by SaveProphecySort, with None when nothing has been saved.
		/// </summary>
		public ProphecyListController.SortType LoadProphecySort()
		{
			// The default None is returned when the key has never been written.
			int save_data = PlayerPrefs.GetInt( SaveKeyProphecySort, (int)ProphecyListController.SortType.None );
			ProphecyListController.SortType result = (ProphecyListController.SortType)save_data;
			// A stored int that matches no SortType member, such as 99, is logged and replaced
			// with None.
			if( System.Enum.IsDefined( typeof( ProphecyListController.SortType ), result ) == false )
			{
				Debug.LogWarningFormat( "Invalid sort value : {0}", result );
				return ProphecyListController.SortType.None;
			}
			// Any defined member, None included, is returned as stored.
			return result;
		}
    }
}
