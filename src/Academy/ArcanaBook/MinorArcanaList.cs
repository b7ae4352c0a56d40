/*
 * Builds and shows a fixed 56-card minor arcana grid from pooled prefabs, with a column of row
 * numbers and a set of count rows, and sends card taps to the arcana book's detail view.
 * CardListActive is the entry point. Activating the object runs OnEnable, which hooks BackButton
 * into the shared header. The list is then built once into the icon and button lists, the panel
 * depth is applied, and the tap handler is bound to each button. A tap carries the card data's
 * suit value, or -1 for an empty slot, into ShowArcanaDetail, which hides the list, the global
 * header and the launcher. BackButton undoes this and returns to the list-select buttons.
 */
namespace Academy.ArcanaBook
{
    using UnityEngine;
    using System.Collections.Generic;
    using Academy.Arcana;
    using PathologicalGames;
    using Academy.UI;
    using Academy.Header;

    public class MinorArcanaList : MonoBehaviour
    {
        [SerializeField]
        ArcanaBook          arcana_book_;                //アルカナページ自体
        [SerializeField]
        GameObject          scroll_bar_object_;         //スクロールバーオブジェクト
        [SerializeField]
        UIPanel             ui_panel_;                  //パネル
        [SerializeField]
        UIPanel             arcana_ui_panel_;           //アルカナパネル
        [SerializeField]
        Transform           card_icon_;                 //カードアイコン
        [SerializeField]
        Transform           line_object_;               //列
        [SerializeField]
        Transform           arcana_count_object_;       //アルカナ数オブジェクト
        [SerializeField]
        Transform           arcana_number_;             //アルカナ番号
        [SerializeField]
        Transform           arcana_;                    //アルカナ
        [SerializeField]
        Transform           number_;                    //数字
        [SerializeField]
        Transform           arcana_count_;              //アルカナ数
        [SerializeField]
        UIScrollView        scroll_view_;               //スクロールビュー
        [SerializeField]
        UIPanel             arcana_list_panel_;         //スクロールパネル
        /// <summary>
        /// Shown and hidden together with this object by CardListActive and BackButton.
        /// </summary>
        [SerializeField]
        GameObject          back_obj_;
        /// <summary>
        /// Every row, icon, number and count object is spawned from this pool, and nothing in this
        /// class despawns them.
        /// </summary>
        [SerializeField]
        SpawnPool pool_;

        UIGrid              arcana_grid_;               //ｱﾙｶﾅのグリット
        UIGrid              number_grid_;               //数字のグリッド
        UIGrid              arcana_count_grid_;         //アルカナ数のグリット
        Transform           line_trans_;                //列のTransForm
        Transform           num_line_trans_;            //数字のTransform
        List<Transform>     arcana_trans_list_ = new List<Transform>();//カードリスト
        List<Transform>     arcana_num_list_ = new List<Transform>();//数リスト
        List<Transform>     arcana_count_list_ = new List<Transform>();//アルカナ数リスト
        /// <summary>
        /// Its Count doubles as the built flag. CreateArcanaList builds only while it is empty, and
        /// nothing in this class empties it, so after the first build later openings reuse the same
        /// icons.
        /// </summary>
        List<ArcanaIcon>    arcana_icon_list_ = new List<ArcanaIcon>();//カードアイコンのリスト
        /// <summary>
        /// Filled in card order, one entry per card, so index i here is card i; ArcanaSetDelegate
        /// indexes it from 0 to 55.
        /// </summary>
        List<ButtonTemplate>          arcana_icon_button_list_ = new List<ButtonTemplate>();//カードアイコンのボタンリスト
        List<UIGrid>        arcana_grid_list_ = new List<UIGrid>();//ｱﾙｶﾅのグリットのリスト
        /// <summary>
        /// Shared by both panels. It defaults to 5 and is reapplied on every CardListActive, so a
        /// value set through SetDepth carries over to later openings.
        /// </summary>
        int                 depth_ = 5;

        /// <summary>
        /// When true, OnEnable does not point the header back button at BackButton, so opening the
        /// list leaves the header's back action as it was.
        /// </summary>
        bool                select_skip_flag_;

        public bool select_skip_flag { get {return select_skip_flag_;} set { select_skip_flag_ = value ; } }

        #region　アルカナ一覧初期準備系
        /// <summary>
        /// アルカナ一覧の有効無効
        /// </summary>
        /// <param name="active"></param>
        public void CardListActive( bool active )
        {
            // Activating here triggers OnEnable before the list is built, so the header back
            // button is registered first.
            gameObject.SetActive(active);
            back_obj_.SetActive(active);
            // The build, depth and delegate steps run whatever the value of active, including the
            // false call from ShowArcanaDetail; the build itself is skipped once icons exist.
            ArcanaListView(true);
            UiPanelDepthSet(depth_);
            // Runs after ArcanaListView because it indexes the button list that the build fills.
            ArcanaSetDelegate();
        }
		
        /// <summary>
        /// アルカナのリセット
        /// </summary>
        public void ArcanaCardReset()
        {
            // Refreshes every built icon in place; before the first build the list is empty and
            // this does nothing.
            for (int i = 0; i < arcana_icon_list_.Count;i++ )
            {
                arcana_icon_list_[i].ArcanaCardSet();
            }
        }
        #endregion

        #region　戻るボタン系
        /// <summary>
        /// 一覧前に戻る処理（決定オートロード時）
        /// </summary>
        public void SkipBackButton()
        {
            // Runs the same teardown the header back button triggers, but can be called directly;
            // 0 fills BackButton's int parameter.
            BackButton(0);
        }
        #endregion

        #region　外部から呼ばれる関数
        //パネルの深さを変更
        public void SetDepth(int depth)
        {
            // Stored so that the next CardListActive reapplies it, and also applied at once.
            depth_ = depth;
            UiPanelDepthSet(depth_);
        }

        /// <summary>
        /// ボタンのデリゲート設定
        /// </summary>
        void ArcanaSetDelegate()
        {
            // Fixed at 56 to match the card count that ArcanaList builds. The button list must
            // already hold at least 56 entries, or the indexing throws.
            for (int i = 0; i < 56; i++)
            {
                ArcanaButtonSetDelegate(i, OnArcanaDelegate);
            }
        }

        /// <summary>
        /// アルカナボタン押下
        /// </summary>
        /// <param name="in_select_arcana_index">アルカナのインデックス</param>
        void OnArcanaDelegate(int in_select_arcana_index)
        {
            // -1 is the return_flag that ArcanaList gives a slot with no card data, so taps on
            // empty slots are ignored. Any other value is that card's suit field, not its list
            // position.
            if (in_select_arcana_index == -1)
            {
                return; //-1(通常ありえない番号なので弾き)
            }
            ShowArcanaDetail(in_select_arcana_index);
        }

        /// <summary>
        /// アルカナ詳細に移動
        /// </summary>
        void ShowArcanaDetail(int arcana_index)
        {
            arcana_book_.arcana_back_ground.TextureBackGroundActive(true);
            // The value passed on is the suit value taken from the tapped button's return_flag,
            // and the view is set up as the Minor type.
            arcana_book_.arcana_detile_view.Initialize(arcana_index, ListSelect.SelectArcanaType.Minor, arcana_book_, false);
            CardListActive(false);
            // The global header and launcher stay hidden while the detail view is up.
            GameSystem.header.HeaderActiveNonDisable(false);
            GameSystem.launcher.LauncherActiveNonDisable(false);
        }
        #endregion

        #region　内部処理

        /// <summary>
        /// ボタン処理
        /// </summary>
        void BackButton(int flag)
        {
            // The int parameter lets this method be registered with the header's SetBackButton in
            // OnEnable.
            arcana_book_.arcana_back_ground.TextureBackGroundActive(false);

            GameSystem.header.BackButtonAnimation(false, null);
            // Only hides the scroll bar. The spawned icons stay in their lists and under this
            // object, so the next CardListActive shows them again without rebuilding.
            DespownArcanaList();
            gameObject.SetActive(false);
            back_obj_.SetActive(false);
            // Hands control back to the arcana book's list-select buttons and restores the
            // ArcanaBook page title that OnEnable replaced.
            arcana_book_.list_select.ButtonListActive(true);
            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.ArcanaBook);
        }
        
        /// <summary>
        /// パネルの深さ設定
        /// </summary>
        void UiPanelDepthSet(int depth)
        {
            // Both panels always carry the same depth.
            ui_panel_.depth = depth;
            arcana_ui_panel_.depth = depth;
        }

        /// <summary>
        /// アルカナ一覧削除
        /// </summary>
        void DespownArcanaList()
        {
            scroll_bar_object_.SetActive(false);
        }
        
        /// <summary>
        /// 一覧表示
        /// </summary>
        void ArcanaListView(bool num_create)
        {
            // num_create is true on every call from this class, so the number column is always
            // built together with the cards.
            CreateArcanaList(num_create);
            scroll_bar_object_.SetActive(true);
        }

        /// <summary>
        /// アルカナリストの生成
        /// </summary>
        void CreateArcanaList(bool num_create)
        {
            //コンポーネントの取得
            if (arcana_grid_ == null) { arcana_grid_ = arcana_.GetComponent<UIGrid>(); }
            // Components are looked up once and cached. The scroll view and list panel fall back
            // to this object's own components only when they were not set in the inspector.
            if (number_grid_ == null) { number_grid_ = number_.GetComponent<UIGrid>(); }
            if (arcana_count_grid_ == null) { arcana_count_grid_ = arcana_count_.GetComponent<UIGrid>(); }
            if (scroll_view_ == null) { scroll_view_ = transform.GetComponent<UIScrollView>(); }
            if (arcana_list_panel_ == null) { arcana_list_panel_ = transform.GetComponent<UIPanel>(); }

            //生成してない（閉じた後は生成しなおし）
            if (arcana_icon_list_.Count == 0)
            {
                // Cards come first, then numbers, and both run only on the first build.
                ArcanaList();
                if (num_create) { ArcanaNumber(); }
            }
        }

        /// <summary>
        /// アルカナボタンにDelegateを入れる
        /// </summary>
        /// <param name="button_id">ボタンインデックス</param>
        /// <param name="mathod">関数</param>
        void ArcanaButtonSetDelegate(int button_id, ButtonTemplate.DelegateFlag mathod)
        {
            // button_id must be below the button list's Count.
            arcana_icon_button_list_[button_id].SetDelegate(mathod);
        }

        /// <summary>
        /// カードリストの生成
        /// </summary>
        void ArcanaList()
        {
            // Read by position: card i uses entry i, so this list needs at least 56 entries, and
            // null entries become empty slots.
            var arcana_data_list = GameSystem.arcana_manager.arcana_data;

            gameObject.transform.localScale = Vector3.one;//アイコンのサイズ戻し
            for (int i = 0; i < 56; i++)
            {
                //列の生成
                if (i % 14 == 0)
                {
                    // A new row starts at i = 0, 14, 28 and 42, giving four rows of 14.
                    // line_trans_ then stays the parent for the next 13 icons.
                    line_trans_ = pool_.Spawn(line_object_);
                    var grid = line_trans_.GetComponent<UIGrid>();
                    line_trans_.parent = arcana_;
                    // Setting parent keeps the world scale, so the local scale is reset to one
                    // after each reparent.
                    line_trans_.localScale = Vector3.one;
                    arcana_grid_list_.Add(grid);
                }

                //カードアイコン生成
                var trans = pool_.Spawn(card_icon_);
                trans.parent = line_trans_;
                trans.localScale = Vector3.one;
                arcana_trans_list_.Add(trans);
                ArcanaIcon icon = trans.GetComponent<ArcanaIcon>();
                icon.Initialize(arcana_data_list[i],false, false, true, null);
                arcana_icon_list_.Add(icon);

                //ボタンのフラグ設定
                bool effective = (arcana_data_list[i] != null);
                ButtonTemplate icon_button = trans.GetComponent<ButtonTemplate>();
                if (effective)
                {
                    // The tap handler receives this suit value, while a null entry gets -1 so that
                    // OnArcanaDelegate ignores it.
                    icon_button.return_flag = arcana_data_list[i].suit;
                }
                else
                {
                    icon_button.return_flag = -1;
                }
                arcana_icon_button_list_.Add(icon_button);
            }
            // The outer grid lays out the four rows, then each row grid lays out its own icons.
            arcana_grid_.Reposition();
            for (int i = 0; i < arcana_grid_list_.Count;i++ )
            {
                arcana_grid_list_[i].Reposition();
            }
            //アルカナ数生成
            var dic = GameSystem.arcana_manager.GetCountHasRankMinor();
            if (dic != null)
            {
                int j = 0;
                // j tracks the position so the last entry can be flagged. With 4 entries
                // final_value is 3 and only j = 3 is final; an empty dictionary gives -1 and no
                // entry is final.
                int final_value = dic.Count - 1;//ループの終わり
                bool final = false;
                int sp_count = 0;
                foreach (var d in dic)
                {
                    final = final_value == j;
                    if ( GameSystem.arcana_manager.IsShowRankGetCount( d.Key, d.Value, final ) == true )
                    {
                        var obj = pool_.Spawn(arcana_count_object_);
                        obj.parent = arcana_count_;
                        obj.localScale = Vector3.one;
                        arcana_count_list_.Add(obj);
                        // 最後のスーツはSPの枚数を取得する
                        if (final == true)
                        { sp_count = GameSystem.arcana_manager.GetMinorSPCount(); }
                        else
                        { sp_count = 56; }
                        // The last entry gets GetMinorSPCount as its total and every other entry
                        // gets a fixed 56, the full card count; final is passed along as well.
                        obj.GetComponent<ArcanaGetCount>().Init(d.Key, d.Value, sp_count, final);
                    }
                    ++j;
                }
            }
            // Runs even when the dictionary is null, then the scroll view returns to its start
            // position for the new content.
            arcana_count_grid_.Reposition();
            scroll_view_.ResetPosition();
        }

        // 数字の描画
        void ArcanaNumber()
        {
            // Only clears the list; objects from an earlier call are not despawned.
            arcana_num_list_.Clear();
            //数字の列生成
            num_line_trans_ = pool_.Spawn(line_object_);
            num_line_trans_.parent = number_;
            num_line_trans_.localScale = Vector3.one;
            var line_icon = num_line_trans_.GetComponent<ArcanaIconLine>();
            //数字の生成
            for (int i = 0; i < 14; i++)
            {
                var obj = pool_.Spawn(arcana_number_);
                obj.parent = num_line_trans_;
                obj.localScale = Vector3.one;
                var sprite = obj.GetComponent<UISprite>();
                // D2 pads to two digits, so i = 0 gives number_01 and i = 13 gives number_14, one
                // sprite for each of the 14 positions in a row.
                sprite.spriteName = "arcanalist_icon_number_" + string.Format("{0:D2}", (i + 1));
                arcana_num_list_.Add(obj);
            }

			//トランスフォームの作成
            line_icon.LineGridSetting(0f, 160f, UIGrid.Arrangement.Vertical, 0);
            // Zeroed after LineGridSetting so the number line sits at the origin of number_.
            num_line_trans_.localPosition = Vector3.zero;
        }
        
        #endregion

        /// <summary>
        /// 演出
        /// </summary>
        void Update()
        {
            // Runs every frame while active. Unlike the SP list, it passes no parent scroll panel
            // and page 0.
            arcana_book_.IconEffect(arcana_ui_panel_, null, arcana_icon_list_, 0);
        }

        void OnEnable()
        {
            // Skipped while select_skip_flag_ is set, so the header keeps whatever back action it
            // already had.
            if (select_skip_flag_ == false)
            {
                GameSystem.header.SetBackButton(BackButton, 0, 2);
                GameSystem.header.BackButtonAnimation(true, null);
            }

            // The title is set on every enable, whatever the skip flag; BackButton later restores
            // the ArcanaBook title.
            GameSystem.header.PageTitleIdSet(Academy.Header.Header.PageTitle.MinorArcana);
        }
    }
}
