/*
 * Builds the arcana book grid from pooled objects: each entry of the arcana manager's list becomes
 * a card icon in a row of 14, and a column of number sprites can be added under number_. Built
 * objects are tracked in lists so DespownArcanaList can return them to the pool and clear the
 * lists, which lets CreateArcanaList build again. Grids, scroll view and panel are fetched lazily
 * on first creation, so ScrollHeightSet depends on CreateArcanaList having run.
 */
using UnityEngine;
using Academy.Arcana;
using System.Collections.Generic;

namespace Academy.ArcanaBook
{
	public class ArcanaListView : MonoBehaviour
	{
        [SerializeField]
		private Transform card_icon_;           //カードアイコン.
        [SerializeField]
		private Transform line_object_;         //ライン.
        [SerializeField]
		private Transform arcana_number_;       //番号アイコン.
        [SerializeField]
		private Transform arcana_;              //アルカナ.
        [SerializeField]
		private Transform number_;              //数字.
		private UIGrid arcana_grid_;            //アルカナグリッド.
		private UIGrid number_grid_;            //数グリッド.
		private UIScrollView scroll_view_;      //スクロールビュー.
        private UIPanel ui_panel_;              //UIパネル.
		private Transform line_trans_ = null;		        //ラインのGameObject.
		private Transform num_line_trans_ = null;		    //数のGameObject.
		
		/// <summary>
		/// Holds the arcana manager's own list object, not a copy; despawning does not clear it.
		/// </summary>
		private List<ArcanaData> arcana_list_ = new List<ArcanaData>();			//アルカナボタンリスト.
		private List<Transform> line_trans_list_ = new List<Transform>();		//ラインのリストGameObject
		private List<Transform> arcana_trans_list_ = new List<Transform>();		//アルカナのリストGameObject
        private List<Transform> arcana_num_list_ = new List<Transform>();       //アルカナの数字リスト.

		/// <summary>
		/// Whether this list is empty decides whether CreateArcanaList builds icons.
		/// </summary>
		private List<ArcanaIcon> arcana_icon_list_ = new List<ArcanaIcon>();	            //アルカナアイコンリスト.
		private List<UI.ButtonTemplate> arcana_icon_button_list_ = new List<UI.ButtonTemplate>();	//アルカナアイコンボタンリスト.
        private List<UIGrid> arcana_grid_list_ = new List<UIGrid>();            //アルカナリストグリッド.

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// アルカナリスト作成
        /// </summary>
        /// <param name="num_create">数字も作成するか</param>
        public void CreateArcanaList(bool num_create)
        {			
			//リスト作成.
			if(arcana_list_.Count == 0)
			{
				// Fetched only while empty, so after one load the same list reference is reused.
				arcana_list_ = GameSystem.arcana_manager.arcana_list;
			}

			//グリッド取得.
            if (arcana_grid_ == null)
			{
				arcana_grid_ = arcana_.GetComponent<UIGrid>();
			}
            if (number_grid_ == null)
			{
				number_grid_ = number_.GetComponent<UIGrid>();
			}
			
			//スクロールビュー取得.
            if (scroll_view_ == null)
			{
				scroll_view_ = transform.GetComponent<UIScrollView>();
			}

			//UIパネル取得.
            if (ui_panel_ == null)
			{
				ui_panel_ = transform.GetComponent<UIPanel>();
			}

			//アルカナアイコン作成.
            if (arcana_icon_list_.Count == 0)
            {
				// Icons are built only when none exist, so calling again without despawning does
				// not duplicate them, and num_create is ignored in that case.
				ArcanaList();
                if (num_create)
                {
                    ArcanaNumber();
                }
            }
		}
        void ArcanaList()
        {

			this.transform.localScale=Vector3.one;

			// Indexes 0, 14, 28 and so on open a new row; with 22 entries, 0 to 13 fill the first
			// row and 14 to 21 the second.
			for(int arcana_index = 0; arcana_index < arcana_list_.Count; arcana_index++)
			{
				//14で一列.
				if(arcana_index % 14 == 0)
				{
					line_trans_ = GameSystem.system_pool_manager.PoolObjectCreate(line_object_);
					UIGrid   temp_grid=  line_trans_.GetComponent<UIGrid>();
					line_trans_.parent = arcana_;
					line_trans_.localScale = Vector3.one;
					line_trans_list_.Add(line_trans_);
					arcana_grid_list_.Add(temp_grid);
				}

				Transform card_icon_trans = GameSystem.system_pool_manager.PoolObjectCreate(card_icon_);
				// Each card is parented to the row opened most recently.
				card_icon_trans.parent = line_trans_;
				card_icon_trans.localScale = Vector3.one;
				arcana_trans_list_.Add(card_icon_trans);
				
				//アルカナアイコン.
				ArcanaIcon temp_ac_icon = card_icon_trans.GetComponent<ArcanaIcon>();
				temp_ac_icon.Initialize(arcana_list_[arcana_index], false,false);
				arcana_icon_list_.Add(temp_ac_icon);
				
				//ボタンコンポーネント.
				bool s= arcana_list_[arcana_index]==null;

				// A null entry gets return_flag -1; otherwise the flag is the entry's suit.
				UI.ButtonTemplate temp_ac_button = card_icon_trans.GetComponent<UI.ButtonTemplate>();
				if(s !=true)
				{
	 				temp_ac_button.return_flag = arcana_list_[arcana_index].suit;
				}else
				{
					temp_ac_button.return_flag = -1;
				}
				arcana_icon_button_list_.Add(temp_ac_button);
			}
			
			// The outer grid is laid out and scrolled to the top before each row grid positions
			// its own cards.
			arcana_grid_.Reposition();
			
			//先頭に戻す.
			scroll_view_.ResetPosition();
			
			//リストの位置調整.子供全てグリッドをかける.
			for(int arcana_grid_count = 0; arcana_grid_count < arcana_grid_list_.Count; arcana_grid_count++)
			{
				arcana_grid_list_[arcana_grid_count].Reposition();
			}
			
			
		}

		//------------------------------------------------------------------------------
		/// <summary>
		/// アルカナの数字の作成.
		/// </summary>
        void ArcanaNumber()
        {
			arcana_num_list_.Clear();
			num_line_trans_ = GameSystem.system_pool_manager.PoolObjectCreate(line_object_);
			num_line_trans_.parent = number_;
			num_line_trans_.localScale = Vector3.one;
			ArcanaIconLine temp_num_line =num_line_trans_.GetComponent<ArcanaIconLine>();
			
			
			// Integer division gives one number sprite per four entries: 56 entries give 14
			// sprites named with suffixes 01 to 14, and 22 entries give 5.
			for(int arcana_number_index = 0; arcana_number_index < arcana_list_.Count/4; arcana_number_index++)
			{
				Transform arcana_number_trans = GameSystem.system_pool_manager.PoolObjectCreate(arcana_number_);
				arcana_number_trans.parent = num_line_trans_;
				arcana_number_trans.localScale = Vector3.one;
				UISprite sprite = arcana_number_trans.GetComponent<UISprite>();
				// D2 pads to two digits, so index 0 yields suffix 01.
				sprite.spriteName = "arcanalist_icon_number_" + string.Format("{0:D2}", arcana_number_index + 1);
				arcana_num_list_.Add(arcana_number_trans);
			}
			
			temp_num_line.LineGridSetting(0f, 160.0f, UIGrid.Arrangement.Vertical, 0);
			num_line_trans_.localPosition = Vector3.zero;
		}
		//------------------------------------------------------------------------------
		/// <summary>
		/// 小窓の高さを設定
		/// </summary>
		/// <param name="clip_size">クリップサイズ</param>
		public void ScrollHeightSet(Vector2 clip_size)
		{
            // The clip region is centred at 0,0 with the given size, and the scroll view is reset
            // to fit the new bounds.
            ui_panel_.baseClipRegion = new Vector4(0, 0, clip_size.x, clip_size.y);
			scroll_view_.ResetPosition();
		}
		//------------------------------------------------------------------------------
		/// <summary>
		/// デリゲートをセット
		/// </summary>
		/// <param name="button_id">ボタン番号</param>
		/// <param name="mathod">登録する処理</param>
		public void ArcanaButtonSetDelegate(int button_id, UI.ButtonTemplate.DelegateFlag mathod)
		{
			// button_id indexes buttons in the order of arcana_list_; an index outside it throws
			// ArgumentOutOfRangeException.
			arcana_icon_button_list_[button_id].SetDelegate(mathod);
		}

        public int GetArcanaListCount()
        {
            // Counts data entries, not built icons, so it stays non-zero after a despawn.
            return arcana_list_.Count;
        }
		
		public void DespownArcanaList()
		{
			for(int line_index = 0; line_index < line_trans_list_.Count; line_index++)
			{
				GameSystem.system_pool_manager.PoolDespown(line_trans_list_[line_index]);
			}
			for(int arcana_trans_index = 0; arcana_trans_index < arcana_trans_list_.Count; arcana_trans_index++)
			{
				GameSystem.system_pool_manager.PoolDespown(arcana_trans_list_[arcana_trans_index]);
			}
            for (int arcana_num_index = 0; arcana_num_index < arcana_num_list_.Count; arcana_num_index++)
            {
                GameSystem.system_pool_manager.PoolDespown(arcana_num_list_[arcana_num_index]);
            }

            // The number line exists only if numbers were built.
            if (num_line_trans_ != null)
            {
                GameSystem.system_pool_manager.PoolDespown(num_line_trans_);
            }
            
            // Emptying the icon lists lets the next CreateArcanaList rebuild from scratch.
            line_trans_list_.Clear();
			arcana_trans_list_.Clear();
            arcana_num_list_.Clear();
            arcana_icon_list_.Clear();
            arcana_icon_button_list_.Clear();
            arcana_grid_list_.Clear();
		}
	}
}
