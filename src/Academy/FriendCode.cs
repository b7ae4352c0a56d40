/*
 * Shows the stored friend code on this object's UILabel each time the object is enabled, and sets
 * the serialized caption label to "ID" only when a code exists.
 */
using UnityEngine;

namespace Academy {
    public class FriendCode : MonoBehaviour {
        [SerializeField]
        private UILabel id_label_;
        private UILabel label;

        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake() {
            label = GetComponent<UILabel>();
        }

        /// <summary>
        /// オブジェクトがアクティブになった時に呼ばれるメソッド
        /// </summary>
        private void OnEnable() {
            // Without a UILabel on this object, only the caption is cleared and nothing else is
            // changed.
            if (label == null) {
                id_label_.text = string.Empty;
                return;
            }

            // A null code blanks both labels, so the caption never appears without a value.
            if (GameConfig.game_config_data.friend_code == null) {
                label.text = string.Empty;
                id_label_.text = string.Empty;
            } else {
                label.text = GameConfig.game_config_data.friend_code;
                id_label_.text = "ID";
            }
        }
    }
}
