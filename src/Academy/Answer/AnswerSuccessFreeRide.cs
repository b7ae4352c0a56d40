/*
 * Drives the free-ride result panel through the shared AnswerFriendList. Initialize stores the
 * manager and the list and hides the panel. Open shows the panel, fills the list from the scene
 * controller's free_ride_friends and sets the free-ride title.
 */
using Academy.UI;
using UnityEngine;

namespace Academy.Answer
{
    public class AnswerSuccessFreeRide : MonoBehaviour
    {
        [SerializeField]
        private Transform friendlist_trans_;

        private AnswerManager manager_;
        private AnswerFriendList friend_list_;

        // 初期化処理
        public void Initialize(AnswerManager manager, AnswerFriendList friend_list)
        {
            this.manager_ = manager;
            this.friend_list_ = friend_list;

            // 非表示にしておく
            this.Close();
        }

        /// <summary>
        /// 開く
        /// </summary>
        public void Open()
        {
            this.gameObject.SetActive(true);

            // 友達リスト作成
            this.friend_list_.FriendListView(this.manager_.scene_controller_.free_ride_friends, false);
            this.friend_list_.SetFreeRideTitle(true);
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            // The list is reset before the panel is hidden, and Initialize also goes through here,
            // so each Open fills a list that was reset first.
            this.friend_list_.FriendListViewReset();
            this.gameObject.SetActive(false);
        }
    }
}
