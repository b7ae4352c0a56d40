/*
 * Lists owned garment items with their quantities and a filter bar. After the base list is built,
 * each equipped item is marked in place, and items that can't be equipped beside an equipped item
 * of the same category are disabled with a notice. The filter is then set up with the given
 * callback. The marking relies on item_data_list_ and item_list_ sharing the same index order.
 */
using System.Collections.Generic;
using Academy.Arcana;

namespace Academy.ArcanaBook
{
    public class ArcanaItemPossessionsList : ArcanaItemScrollListBase<ArcanaItemShortUI>
    {
        #region Inspector variable
        
        [UnityEngine.SerializeField]  private MinorArcanaEquipList equip_list_; //!< 大アルカナ装備確認用
        [UnityEngine.SerializeField]  private ArcanaItemFilterButton filter_;    //!< アイテム一覧フィルター
        #endregion
        #region Public Method

        /// <summary>
        /// アルカナポップアップリストのセットアップ<br/>
        /// リストの項目数や項目設定は事前に設定されていることを前提とする
        /// </summary>
        /// <param name="item_id_list">所持しているユニークアイテムのIDリスト</param>
        /// <param name="item_type">所持しているアイテムリストの種類</param>
        /// <param name="equip_id_list">装備しているアイテムのIDリスト</param>
        /// <param name="callback">フィルター適用後処理</param>
        public void Setup(List<int> item_id_list, ArcanaItemUIBase.ItemType item_type, List<int> equip_id_list, ArcanaItemFilterButton.OnFilter callback)
        {
            // Every entry first passes through SetupItem below, which enables it and clears its
            // markers before any marking.
            base.Setup(item_id_list, item_type, false);

            // A null equip list skips all marking, so every item stays selectable.
            if (equip_id_list != null)
            {
                string non_equip_text = GameTextBank.GameTextList.GetTable("ArcanaBook", "ARCANABOOK_UNSELECT_NON_EQUIP").text;
                // The garments are resolved once so that index j here lines up with item_list_[j].
                List<ArcanaGarment> all_list = item_data_list_.ConvertAll(p => GameSystem.arcana_garment.get(p));
                List<ArcanaGarment> equip_list = equip_id_list.ConvertAll(p => GameSystem.arcana_garment.get(p));

                for (int i = 0; i < equip_list.Count; ++i)
                {
                    if (equip_list[i] == null) continue;

                    for (int j = 0; j < all_list.Count; ++j)
                    {
                        // Only items of the same category as the equipped one are compared. Ids
                        // that fail to resolve are skipped.
                        if (all_list[j] == null || all_list[j].category != equip_list[i].category) continue;

                        if (all_list[j].id == equip_list[i].id)
                        {
                            // The equipped item itself is disabled and shows the equip icon with
                            // no notice.
                            item_list_[j].SetActiveButton(false);
                            item_list_[j].SetActiveDrag(visible_slider);
                            item_list_[j].SetVisibleEquipIcon(true);
                            item_list_[j].SetUnselectText(null);
                        }
                        else if (equip_list_.IsEquipable(equip_list[i], all_list[j], false) == false)
                        {
                            // An item equip_list_ reports as not equipable with this equipped
                            // garment is disabled and shows the "non equip" notice.
                            item_list_[j].SetActiveButton(false);
                            item_list_[j].SetActiveDrag(visible_slider);
                            item_list_[j].SetVisibleEquipIcon(false);
                            item_list_[j].SetUnselectText(non_equip_text);
                        }
                    }
                }
            }

            // Runs even when callback is null. OnSelect then updates the flags without notifying
            // anyone.
            filter_.Setup(callback);
        }

        public override void Setup(List<int> item_id_list, ArcanaItemUIBase.ItemType item_type, bool is_changelayer)
        {
            // The base-signature path passes no equip list and no filter callback.
            Setup(item_id_list, item_type, null, null);
        }


        #endregion
        #region Private Method

        protected override void SetupItem(ArcanaItemShortUI new_item, int item_id, ArcanaItemUIBase.ItemType item_type, bool is_drag)
        {
            base.SetupItem(new_item, item_id, item_type, is_drag);
            ArcanaGarment garment = GameSystem.arcana_garment.get(item_id);
            // Badge quantities are read from the user's item data. garment must resolve, or the id
            // access throws.
            new_item.SetBadgeNum(GameSystem.user.item_data.GetArcanaItemQuantity(garment.id));
            new_item.SetVisibleAbilityDesc(true, false);
            new_item.SetActiveButton(true);
            new_item.SetActiveDrag(is_drag);
            new_item.SetVisibleEquipIcon(false);
            new_item.SetUnselectText(null);
        }
        #endregion
        #region Event Method

        void Start()
        {
        }
        #endregion
    }
}
