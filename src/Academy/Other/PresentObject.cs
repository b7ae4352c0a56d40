/*
 * Shows one entry of a present list and reports when its receive button is pressed. SetData fills
 * the title, message and date labels from a PresentListData and wires the button to PushSelect,
 * and SetReceived swaps the button for the received stamp. On a press, an item present that would
 * push the user's held count past its maximum opens a popup and stops there; any other press
 * passes the present id and this object to push_select. OnDestroy unhooks the button and drops
 * every reference.
 */
using UnityEngine;

namespace Academy.Other
{
    public class PresentObject : MonoBehaviour
    {
        /// <summary>
        /// プレゼントの種別
        /// </summary>
        private enum PresentType
        {
            /// <summary>
            /// 未設定
            /// </summary>
            None = 0,
            /// <summary>
            /// 愛多流百
            /// </summary>
            Amethyst,
            /// <summary>
            /// ゴールド
            /// </summary>
            Gold,
            /// <summary>
            /// アルカナ
            /// </summary>
            Arcana,
            /// <summary>
            /// 装備
            /// </summary>
            Equipment,
            /// <summary>
            /// アイテム
            /// </summary>
            Item,
        }
        /// <summary>
        /// 受け取りボタン押された
        /// </summary>
        public delegate void PushDelegate(int id, Academy.Other.PresentObject obj);

        [SerializeField]
        private UILabel title_;
        [SerializeField]
        private UILabel message_;
        [SerializeField]
        private UILabel time_;
        [SerializeField]
        private Academy.UI.ButtonTemplate get_button_;
        [SerializeField]
        private GameObject geted_stamp_;

        /// <summary>
        /// プレゼントリスト情報
        /// </summary>
        private API.PresentListData present_data_;
        /// <summary>
        /// 取得済み
        /// </summary>
        private bool is_resaved_ = false;
        /// <summary>
        /// 選んだ時のデリゲート
        /// </summary>
        public PushDelegate push_select { get; set; }
        /// <summary>
        /// プレゼントデータの取得
        /// </summary>
        public API.PresentListData present_data { get { return present_data_; } }
        /// <summary>
        /// 受取済みかどうか
        /// </summary>
        public bool is_received { get { return is_resaved_; } }
        /// <summary>
        /// データの設定
        /// </summary>
        /// <param name="present_data"></param>
        public void SetData(API.PresentListData present_data)
        {
            // SetData must run before the button can be pressed, since PushSelect reads
            // present_data_ without a null check.
            present_data_ = present_data;

            // 受取りボタンにデリゲートを設定
            get_button_.SetDelegate(PushSelect);
            // 階層リセット
            get_button_.ResetLayer();
            // タイトルの設定
            title_.text = present_data_.title;
            // メッセージの設定
            Academy.Common.Utility.SetTextAndColor(message_, present_data_.message, Color.black, true);
            // 日付の設定
            time_.text = GameTextBank.GameTextList.GetTable("Present", "ITEMTYPE_01").text + present_data_.presentDate.Year + "/" + 
                                                                                             present_data_.presentDate.Month + "/" + 
                                                                                             present_data_.presentDate.Day;
        }
        /// <summary>
        /// 受取済みか設定
        /// </summary>
        /// <param name="received"></param>
        public void SetReceived(bool received)
        {
            // The button and the stamp are always set to opposite states, so a received entry
            // cannot be pressed again; is_received returns the last value passed here.
            get_button_.gameObject.SetActive(received == false);
            geted_stamp_.SetActive(received);
            is_resaved_ = received;
        }
        /// <summary>
        /// 選択された
        /// </summary>
        /// <param name="flag"></param>
        private void PushSelect(int flag)
        {
            // アイテムの場合
            if (present_data_.presentType == 5)
            {
                // アイテム情報を取得
                var item_data = GameSystem.user.item_data.GetItem(present_data_.presentTypeId);
                // 所持数が最大を越えているチェック
                if (item_data != null)
                {
                    // Example: holding 95 with a maximum of 99, a present of 10 gives 105 > 99 and
                    // is refused, while a present of 4 reaching exactly 99 is allowed. An item the
                    // user does not hold yet (null item_data) is never checked.
                    if (item_data.quantity + present_data_.presentQuantity > item_data.quantityMax)
                    {
                        // アイテム限界越えポップアップ表示
                        var table_data = GameTextBank.GameTextList.GetTable("Present", "PRESENT_LIMIT_OVER_ITEM");
                        // The early return keeps push_select from running, so the present stays
                        // unreceived.
                        GameSystem.popup_manager.SetPopup(0, new Vector2(600, 350), true, false, table_data.text, null, null, null, true, 300);
                        return;
                    }
                }
            }

            // The value 5 tested above matches PresentType.Item in the enum. The button's flag is
            // not passed on, and push_select must already be set by the owner.
            push_select(present_data_.presentId, this);
        }
        /// <summary>
        /// 破棄
        /// </summary>
        private void OnDestroy()
        {
            // Clearing the button delegate stops a later press from calling PushSelect on this
            // destroyed object.
            get_button_.DelegateClear();
            push_select = null;
            title_ = null;
            message_ = null;
            time_ = null;
            get_button_ = null;
            geted_stamp_ = null;
            present_data_ = null;
        }
    }
}
