/*
 * Builds a scrollable grid of special minor arcana for a range of suits inside an outer paged
 * scroll view. Each run of entries that share a suit becomes one row, and the grid also gets a
 * number column sized to the longest row, a suit icon for each row and a set of count rows.
 * CardListActive stores the outer panel and page, builds once from pooled prefabs, binds the tap
 * handler to every button and shows the scroll bar. A tap forwards a card's suit value to the
 * arcana book's detail view, or is ignored when the value is -1. Update drives the book's icon
 * effect each frame, and OnDestroy returns every spawned object to the pool.
 */
namespace Academy.ArcanaBook
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Academy.Arcana;
    using Academy.GameData;
    using PathologicalGames;
    using Academy.UI;
    using Academy.Header;

    public class SpMinorArcanaList : MonoBehaviour
    {
        [SerializeField]
        ArcanaBook          arcana_book_;                //全体
        [SerializeField]
        GameObject          scroll_bar_object_;         //スクロールバーオブジェクト
        [SerializeField]
        GameObject          back_obj_;                  //戻るボタンを受け付けるオブジェクト
        [SerializeField]
        Transform           card_icon_;                 //カードアイコン
        [SerializeField]
        Transform           line_object_;               //列
        [SerializeField]
        Transform           arcana_count_object_;       //アルカナカウント
        [SerializeField]
        Transform           arcana_number_;             //アルカナ
        [SerializeField]
        Transform           arcana_;                    //アルカナ
        [SerializeField]
        Transform           number_;                    //数字
        [SerializeField]
        Transform           arcana_count_;              //アルカナ
        [SerializeField]
        UIScrollView        scroll_view_;               //スクロールビュー
        [SerializeField]
        UIPanel             arcana_list_panel_;         //スクロールパネル
        /// <summary>
        /// Pre-placed sprites, one for each row in order; SoorTextSet shows as many as there are
        /// rows and hides the rest.
        /// </summary>
        [SerializeField]
        List<UISprite>      soot_icon_list_;            //スーツアイコン追加分
        [SerializeField]
        SpawnPool pool_;

        UIGrid              arcana_grid_;               //ｱﾙｶﾅのグリット
        UIGrid              number_grid_;               //数字のグリッド
        UIGrid              arcana_count_grid_;         //カウントのグリット
        Transform           line_trans_;                //列のTransForm
        Transform           num_line_trans_;            //数字のTransform
        /// <summary>
        /// The outer scroll view's panel, which Update passes with page_ to the book's icon effect
        /// every frame.
        /// </summary>
        UIPanel             parent_scroll_panel_;       //公開スクロールのパネルのコンポーネント
        /// <summary>
        /// Which page of the outer scroll this list sits on; stored by CardListActive.
        /// </summary>
        int                 page_;                      //ページ


        /// <summary>
        /// Row objects are kept here so that OnDestroy can despawn them.
        /// </summary>
        List<Transform>     line_trans_list_ = new List<Transform>();//列のリスト
        List<Transform>     arcana_trans_list_ = new List<Transform>();//カードリスト
        List<Transform>     arcana_num_list_ = new List<Transform>();//数リスト
        List<Transform>     arcana_count_list_ = new List<Transform>();//数リスト
        List<ArcanaIcon>    arcana_icon_list_ = new List<ArcanaIcon>();//カードアイコンのリスト
        List<ButtonTemplate>          arcana_icon_button_list_ = new List<ButtonTemplate>();//カードアイコンのボタンリスト
        List<UIGrid>        arcana_grid_list_ = new List<UIGrid>();//ｱﾙｶﾅのグリットのリスト

        /// <summary>
        /// One SuitData per row, in row order, filled during the build and read by SoorTextSet.
        /// </summary>
        List<SuitData>      suit_list_ = new List<SuitData>();//スーツリスト

        #region　アルカナ一覧初期準備系
        /// <summary>
        /// アルカナ一覧の有効化
        /// </summary>
        public void CardListActive(
            ArcanaSuit start_suit, ArcanaSuit end_suit, UIScrollView scroll, int page)
        {
            // page_ and the outer panel are read only by Update.
            page_ = page;
            parent_scroll_panel_ = scroll.GetComponent<UIPanel>();

            back_obj_.SetActive(true);
            // Only OnDestroy empties the icon list, so later calls reuse the existing icons and
            // their suit range is ignored.
            CreateArcanaList(start_suit, end_suit, scroll);
            // Binds after the build, over exactly as many buttons as were created.
            ArcanaSetDelegate();
            scroll_bar_object_.SetActive(true);
        }
		
        /// <summary>
        /// アルカナのリセット
        /// </summary>
        public void ArcanaCardReset()
        {
            // Refreshes each built icon; does nothing before the first build.
            for (int i = 0; i < arcana_icon_list_.Count; i++)
            {
                arcana_icon_list_[i].ArcanaCardSet();
            }
        }
        #endregion

        #region　戻るボタン系
        public void BackButton()
        {
            // Only hides the back-input object; the grid and its icons stay built.
            back_obj_.SetActive(false);
        }
        #endregion

        #region　内部処理
        //カードリストの生成
        void CreateArcanaList(
            ArcanaSuit start_suit, ArcanaSuit end_suit, UIScrollView scroll)
        {
            //コンポーネントの取得
            if (arcana_grid_ == null) { arcana_grid_ = arcana_.GetComponent<UIGrid>(); }
            // Components are cached on first use. The scroll view and list panel fall back to this
            // object's own components when they were not set in the inspector.
            if (number_grid_ == null) { number_grid_ = number_.GetComponent<UIGrid>(); }
            if (arcana_count_grid_ == null) { arcana_count_grid_ = arcana_count_.GetComponent<UIGrid>(); }
            if (scroll_view_ == null) { scroll_view_ = transform.GetComponent<UIScrollView>(); }
            if (arcana_list_panel_ == null) { arcana_list_panel_ = transform.GetComponent<UIPanel>(); }

            //生成してない（閉じた後は生成しなおし）
            if (arcana_icon_list_.Count == 0)
            {
                // Returns the longest row length, which sizes the number column; SoorTextSet then
                // labels the rows recorded during the build.
                var arcana_max = ArcanaIconListCreate(start_suit, end_suit, scroll);
                ArcanaNumber(arcana_max);
                SoorTextSet();
            }
        }

        /// <summary>
        /// アルカナボタンにDelegateを入れる
        /// </summary>
        /// <param name="button_id">ボタンインデックス</param>
        /// <param name="mathod">関数</param>
        void ArcanaButtonSetDelegate(
            int button_id, ButtonTemplate.DelegateFlag mathod)
        {
            arcana_icon_button_list_[button_id].SetDelegate(mathod);
        }

        void ArcanaSetDelegate()
        {
            // Covers every built button, so it works with any row count.
            for (int i = 0; i < arcana_icon_button_list_.Count; i++)
            {
                ArcanaButtonSetDelegate(i, ArcanaDelegate);
            }
        }
        void ArcanaDelegate(int flag)
        {
            // -1 marks an icon whose suit matched no card data, so such taps are ignored.
            if (flag == -1)
            {
                return; //-1(通常ありえない番号なので弾き)
            }
            // Unlike the minor list, this leaves the list object and the background as they are,
            // and only hides back_obj_, the header and the launcher.
            arcana_book_.arcana_detile_view.Initialize(flag, ListSelect.SelectArcanaType.SpMinor, arcana_book_, false);
            back_obj_.SetActive(false);
            GameSystem.header.HeaderActiveNonDisable(false);
            GameSystem.launcher.LauncherActiveNonDisable(false);
        }

        /// <summary>
        /// カードリストの生成
        /// </summary>
        int ArcanaIconListCreate(
            ArcanaSuit start_suit, ArcanaSuit end_suit, UIScrollView scroll)
        {
            // Cards are matched to this data by their suit field below, not by index.
            var arcana_data_list = GameSystem.arcana_manager.arcana_data;

            gameObject.transform.localScale = Vector3.one;//アイコンのサイズ戻し
            // max_arcana counts the icons in the current row, and max_suits keeps the longest
            // finished row.
            int max_suits = 0;
            int max_arcana = 0;
            // Entries for the suit range, with the bounds cast to int; rows follow the order of
            // this list.
            var arcana_list =
                GameSystem.arcana_manager.GetDictionaryProtectionArcana((int)start_suit, (int)end_suit);
            int last_suit = -1;
            for (int i = 0; i < arcana_list.Count; i++)
            {
                //列の生成
                var suit = GameSystem.arcana_manager.GetSuitData(arcana_list[i].suit);
                // A new row starts whenever the SuitData suit differs from the previous entry's,
                // so only consecutive entries share a row. Suit values A, A, A, B, B give rows of
                // 3 and 2: at i = 3 max_suits becomes 3 and max_arcana restarts, and after the
                // loop max_suits stays 3.
                if (suit.suit != last_suit)
                {
                    line_trans_ = pool_.Spawn(line_object_);
                    var grid = line_trans_.GetComponent<UIGrid>();
                    line_trans_.parent = arcana_;
                    // Reparenting keeps the world scale, so the local scale is reset to one.
                    line_trans_.localScale = Vector3.one;
                    line_trans_list_.Add(line_trans_);
                    arcana_grid_list_.Add(grid);
                    last_suit = suit.suit;
                    suit_list_.Add(suit);
                    // Folds in the row just finished; at i = 0 both values are 0, so nothing
                    // changes.
                    max_suits = Mathf.Max(max_suits, max_arcana);
                    max_arcana = 0;
                }
                ++max_arcana;

                //カードアイコン生成
                var trans = pool_.Spawn(card_icon_);
                trans.parent = line_trans_;
                trans.localScale = Vector3.one;
                arcana_trans_list_.Add(trans);
                ArcanaIcon icon = trans.GetComponent<ArcanaIcon>();
                // Finds the first card data whose suit equals this entry's suit, or null. The
                // search runs immediately, so the lambda reads the current i.
                var arcana = System.Linq.Enumerable.FirstOrDefault(arcana_data_list, (a) =>
				{
					return (a != null && a.suit == arcana_list[i].suit);
		        });
                // The outer scroll view is passed to each icon.
                icon.Initialize(arcana, false, false, true, scroll);
                arcana_icon_list_.Add(icon);

                //ボタンのフラグ設定
                bool effective = (arcana != null);
                var icon_button = trans.GetComponent<ButtonTemplate>();
                if (effective)
                {
                    // The tap handler receives this suit value, and a failed match gives -1.
                    icon_button.return_flag = arcana.suit;
                }
                else
                {
                    icon_button.return_flag = -1;
                }
                // Every icon is set fully opaque, whether or not card data was found.
                icon.ArcanaTextureAlpha(1.0f);
                arcana_icon_button_list_.Add(icon_button);
            }
            // The outer grid places the rows, then each row grid places its own icons.
            arcana_grid_.Reposition();
            for (int i = 0; i < arcana_grid_list_.Count; i++)
            {
                arcana_grid_list_[i].Reposition();
            }

            // Counts the last row, which the loop never folds in.
            max_suits = Mathf.Max(max_suits, max_arcana);
            var arcana_pos = arcana_count_.localPosition;
            // Moves the count block down by the longest row less 0.3 of a cell: 3 icons with a
            // cellHeight of 100 give y = -270. With no entries max_suits is 0, and y is +30 for
            // that same cell height.
            arcana_pos.y = - (max_suits - 0.3f) * arcana_grid_.cellHeight;
            arcana_count_.localPosition = arcana_pos;

            //アルカナ数の描画
            var dic = GameSystem.arcana_manager.GetCountHasRankSPMinor();
            if (dic != null)
            {
                int j = 0;
                // With 4 entries only j = 3 is final, and an empty dictionary makes no entry
                // final.
                int final_value = dic.Count - 1;//ループの終わり
                bool final = false;
                int protection_value = 0;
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
                        { protection_value = GameSystem.arcana_manager.GetProtectionSPCount(); }
                        else
                        { protection_value = GameSystem.arcana_manager.GetProtectionCount(d.Key); }
                        // The last entry gets GetProtectionSPCount as its total, and every other
                        // entry gets GetProtectionCount for its key.
                        obj.GetComponent<ArcanaGetCount>().Init(d.Key, d.Value, protection_value, final);
                    }
                    ++j;
                }
            }
            // Runs even when the dictionary is null; the scroll view then resets to its start.
            arcana_count_grid_.Reposition();
            scroll_view_.ResetPosition();
            // The longest row length, including the last row.
            return max_suits;
        }

        // 番号の描画
        void ArcanaNumber(int max_count)
        {
            // Only clears the list; earlier objects are not despawned here.
            arcana_num_list_.Clear();
            //数字の列生成
            num_line_trans_ = pool_.Spawn(line_object_);
            num_line_trans_.parent = number_;
            num_line_trans_.localScale = Vector3.one;
            var line_icon = num_line_trans_.GetComponent<ArcanaIconLine>();
 
            //数字の生成
            for (int i = 0; i < max_count; i++)
            {
                var obj = pool_.Spawn(arcana_number_);
                obj.parent = num_line_trans_;
                obj.localScale = Vector3.one;
                var sprite = obj.GetComponent<UISprite>();
                // D2 is a minimum width, so 1 gives number_01 and 12 gives number_12. A max_count
                // of 0 leaves an empty number line.
                sprite.spriteName = "arcanalist_icon_number_" + string.Format("{0:D2}", (i + 1));
                arcana_num_list_.Add(obj);
            }

			//位置の調整
            line_icon.LineGridSetting(0, 160, UIGrid.Arrangement.Vertical, 0);
            // Zeroed after LineGridSetting so the column starts at the origin of number_.
            num_line_trans_.localPosition = Vector3.zero;
        }

        void SoorTextSet()
        {
            // Labels only as many rows as there are sprites. With 3 rows and 5 sprites, sprites 0
            // to 2 are shown and 3 and 4 are hidden; with more rows than sprites, the extra rows
            // get no icon.
            int count = Mathf.Min(suit_list_.Count, soot_icon_list_.Count);
            int i = 0;
            for (i = 0; i < count; i++)
            {
                soot_icon_list_[i].gameObject.SetActive(true);
                // Suit 3 gives arcanalist_icon_03, and MakePixelPerfect then sizes the sprite to
                // its native dimensions.
                soot_icon_list_[i].spriteName = "arcanalist_icon_" +
                    suit_list_[i].suit.ToString("D2");
                soot_icon_list_[i].MakePixelPerfect();
            }
            // i carries on from the first loop, so hiding starts at the first unused sprite.
            for (; i < soot_icon_list_.Count; i++)
            {
                soot_icon_list_[i].gameObject.SetActive(false);
            }
        }
        #endregion

        /// <summary>
        /// 演出
        /// </summary>
        void Update()
        {
            // Unlike the minor list, this passes the outer scroll panel and this list's page.
            arcana_book_.IconEffect(arcana_list_panel_, parent_scroll_panel_, arcana_icon_list_, page_);
        }

        void OnDestroy()
        {
            // Serialized and cached references are dropped, but pool_ is kept because the despawn
            // calls below need it.
            arcana_book_ = null;
            scroll_bar_object_ = null;
            back_obj_ = null;
            card_icon_ = null;
            line_object_ = null;
            arcana_count_object_ = null;
            arcana_number_ = null;
            arcana_ = null;
            number_ = null;
            arcana_count_ = null;
            scroll_view_ = null;
            arcana_list_panel_ = null;

            arcana_grid_ = null;
            number_grid_ = null;
            arcana_count_grid_ = null;
            line_trans_ = null;
            // Despawned before its reference is cleared.
            pool_.Despawn(num_line_trans_);
            num_line_trans_ = null;
            
            // Rows, icons, count objects and numbers all go back to the pool, and then every list
            // is emptied.
            for (int i = 0; i < line_trans_list_.Count; i++)
            {
                pool_.Despawn(line_trans_list_[i]);
            }
            for ( int i = 0; i < arcana_trans_list_.Count; i++)
            {
                pool_.Despawn(arcana_trans_list_[i]);
            }
            for ( int i = 0; i < arcana_count_list_.Count; i++)
            {
                pool_.Despawn(arcana_count_list_[i]);
            }
            for ( int i = 0; i < arcana_num_list_.Count; i++ )
            {
                pool_.Despawn(arcana_num_list_[i]);
            }
            line_trans_list_.Clear();
            arcana_trans_list_.Clear();
            arcana_num_list_.Clear();
            arcana_count_list_.Clear();
            arcana_icon_list_.Clear();
            arcana_icon_button_list_.Clear();
            arcana_grid_list_.Clear();
        }
    }
}
