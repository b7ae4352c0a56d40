/*
 * Serves as a display holder for three text labels wired in the inspector: each string property
 * reads or writes its label's text directly, and SetActive shows or hides the object carrying the
 * component. No state is kept beyond the label references, so each label field must be assigned
 * before its property is used.
 */
using UnityEngine;

namespace Academy
{
    namespace Friend
    {
        /// <summary>
        /// 親密度大秘儀プランUIのディスパッチャクラス
        /// </summary>
        public class FriendBigArcanaPlanDispatcher : UnityEngine.MonoBehaviour
        {
            #region Serializedフィールド

            /// <summary>
            /// サブタイトルテキスト
            /// </summary>
            [SerializeField]
            private UILabel sub_title_text_;

            /// <summary>
            /// 親密度大秘儀名テキスト
            /// </summary>
            [SerializeField]
            private UILabel big_arcana_name_;

            /// <summary>
            /// 親密度大秘儀レベルテキスト
            /// </summary>
            [SerializeField]
            private UILabel big_arcana_lv_;

            #endregion
            #region プロパティ

            /// <summary>
            /// サブタイトルのテキスト
            /// </summary>
            public string sub_title_text
            {
                get
                {
                    // Reads the label's current text with nothing cached, so changes made to the
                    // label elsewhere are returned too.
                    return sub_title_text_.text;
                }
                set
                {
                    // Writes straight to the label, so the shown text changes on assignment.
                    sub_title_text_.text = value;
                }
            }
            /// <summary>
            /// 親密度大秘儀名のテキスト
            /// </summary>
            public string big_arcana_name
            {
                get
                {
                    return big_arcana_name_.text;
                }
                set
                {
                    // Same forwarding as the subtitle; no formatting of the name happens here.
                    big_arcana_name_.text = value;
                }
            }

            /// <summary>
            /// 親密度大秘儀レベルのテキスト
            /// </summary>
            public string big_arcana_lv
            {
                get
                {
                    return big_arcana_lv_.text;
                }
                set
                {
                    // The level is taken as an already formatted string; no number conversion is
                    // done.
                    big_arcana_lv_.text = value;
                }
            }
            #endregion

            #region 公開メソッド
            /// <summary>
            /// GameObjectの有効状態を設定
            /// </summary>
            /// <param name="in_active">有効状態フラグ</param>
            public void SetActive(bool in_active)
            {
                // Toggles the GameObject this component sits on, not each label separately.
                this.gameObject.SetActive(in_active);
            }
            #endregion
        }
    }
}
