/*
 * Hosts the shop purchase list. Initialize instantiates the ShopBuyList prefab under the list
 * parent and binds the item prefab to it. CreateShopBuyList fills and shows the list, and
 * CloseShopBuyList despawns its rows and hides it. LoadTexture loads the parchment background and
 * then hides the list parent until a list is created. Initialize must run before CreateShopBuyList
 * or CloseShopBuyList, because shop_buy_list_ stays null until then.
 */
using UnityEngine;
using Academy;
using Academy.Common;
using System.Collections.Generic;
using Academy.Equipment;
using System.Collections;
using GameTextBank;
using UnityEngine.Events;

namespace Academy.Shop
{
    /// <summary>
    /// ショップの購入リストを制御するオブジェクトクラス
    /// </summary>
    public class ShopBuyListObject : MonoBehaviour
    {
        #region Serialized

        [SerializeField]
        private Transform shop_buy_list_parent_;

        [SerializeField]
        private ShopBuyList shop_buy_list_prefab_;

        [SerializeField]
        private ShopBuyItem shop_buy_item_prefab_;

        [SerializeField]
        private UILabel coming_soon_label_;

        [SerializeField]
        private SetBinderTexture base_sprite_setbinder_;
        [SerializeField]
        private UISprite title_sprite_;
        #endregion

        #region Field

        private ShopBuyList shop_buy_list_ = null;
        private List<EquipmentData> equipment_data_list_ = new List<EquipmentData>();

        #endregion

        /// <summary>
        /// 初期化。
        /// </summary>
        public void Initialize()
        {
            // Setting transform.parent keeps the world transform, so scale and position are reset
            // afterwards to put the list at the parent's origin at scale 1.
            shop_buy_list_ = Instantiate(shop_buy_list_prefab_) as ShopBuyList;
            shop_buy_list_.transform.parent = shop_buy_list_parent_;
            shop_buy_list_.transform.localScale = Vector3.one;
            shop_buy_list_.transform.localPosition = Vector3.zero;
            shop_buy_list_.Init(shop_buy_item_prefab_);
            // The coming-soon label starts empty and is resized to fit that text.
            coming_soon_label_.text = string.Empty;
            coming_soon_label_.MakePixelPerfect();
        }

        /// <summary>
        /// ショップ購入リストのリスト作成
        /// </summary>
        public void CreateShopBuyList(List<EquipmentData> in_equipment_list)
        {
            shop_buy_list_.CreateList(in_equipment_list);

            // The parent is activated only after the rows are built.
            shop_buy_list_parent_.gameObject.SetActive(true);
        }

        /// <summary>
        /// ショップ購入リストクローズ
        /// </summary>
        public void CloseShopBuyList()
        {
            // Rows are returned through AllDespown before the parent is hidden, so the next
            // CreateShopBuyList starts from an empty list.
            shop_buy_list_.AllDespown();
            shop_buy_list_parent_.gameObject.SetActive(false);
        }

        /// <summary>
        /// The coroutine waits until the load completes; the callback calls Apply on the result and
        /// then hides the list parent.
        /// </summary>
        public IEnumerator LoadTexture()
        {
            yield return StartCoroutine(base_sprite_setbinder_.LoadTexture(TextureList.GetFileName("PARCHMENT_00"),
                p =>
                {
                    p.Apply();
                    shop_buy_list_parent_.gameObject.SetActive(false);
                }, GameSystem.instance));
        }

    }
}
