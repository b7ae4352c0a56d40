/*
 * Opens and closes the friend-list panel. Initialize must run first, because it hides the panel
 * and records the back button's starting position. FriendListView fills friend_item_list, realigns
 * the grid and scroll view, optionally wires the back button and the Android back key to close the
 * panel, resets the title and turns the launcher's black overlay on. FriendListViewReset unwires
 * the back button, slides it out, turns the overlay off and hides the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Academy;
using Academy.UI;
using Academy.Common;


namespace Academy.Answer
{
    public class AnswerFriendList : MonoBehaviour
    {
        /// <summary>
        /// FriendListGrid.
        /// </summary>
        [SerializeField]
        UIGrid grid_;

        /// <summary>
        /// FriendScrollView.
        /// </summary>
        [SerializeField]
        UIScrollView scroll_view_;

        /// <summary>
        /// FriendListObject.
        /// </summary>
        [SerializeField]
        GameObject friend_list_object_;


        /// <summary>
        /// 戻るボタン
        /// </summary>
        [SerializeField]
        ButtonTemplate back_button_;

        /// <summary>
        /// 戻るボタン
        /// </summary>
        [SerializeField]
        AndroidBackKey android_back_key_;

        /// <summary>
        /// 「戻るボタン」にスライドイン/アウトのアニメーションを設定 
        /// </summary>
        [SerializeField]
        MoveCurveAnimation back_button_animation_;


		/// <summary>
		/// アイテムリストを默まう
		/// </summary>
		[SerializeField]
		private AnswerFriendItemList friend_item_list;

        [SerializeField]
        private UISprite mask_sprite_;

        [SerializeField]
        private UISprite title_sprite_;

        /// <summary>
        /// 生成されたPrefabのリスト.
        /// </summary>
        List<Transform> friend_trans_list_ = new List<Transform>();

        /// <summary>
        /// Recorded in Initialize and put back before each slide-in, so every opening animation
        /// starts from the same place.
        /// </summary>
        Vector3 back_button_first_position_ = Vector3.zero;

        //===============================================================================
        //===============================================================================

        /// <summary>
        /// 初期化.
        /// </summary>
        public void Initialize()
        {
            friend_list_object_.SetActive(false);
            back_button_first_position_ = back_button_.transform.localPosition;
        }

        /// <summary>
        /// フレンドリストの表示を行う
        /// </summary>
        /// <param name="friend_data">Friend data list.</param>
        /// <param name="visible_back">If set to <c>true</c> 戻るボタンを表示する</param>
        public void FriendListView(List<AnswerFriendData> friend_data, bool visible_back=true)
        {
            PrefabListDespown();
            friend_list_object_.SetActive(true);

            CreateFriendList(friend_data);

			// アイテムリストリポジション
			grid_.Reposition();
			// ドラッグスクロールのポジションを初期化
			scroll_view_.ResetPosition();

			if(visible_back)
			{
                back_button_.gameObject.SetActive(true);
				back_button_.SetDelegate(OnBackButton);
				// The hardware back key sends "OnClick" to the back button, so it acts like a tap
				// on that button.
				android_back_key_.SetSendMessageObject(back_button_.gameObject, "OnClick");
				back_button_.transform.localPosition = back_button_first_position_;
				// Animation index 0 is played when the list opens, and index 1 in
				// FriendListViewReset when it closes.
				back_button_animation_.StartAnimation(0);
			}
			else
			{
                back_button_.gameObject.SetActive(false);
			}

            // The mask is shown only when the back button is.
            mask_sprite_.enabled = visible_back;

            // Opening always shows the normal title. A free-ride title must be set after this
            // call.
            SetFreeRideTitle(false);

			GameSystem.launcher.LauncherBlackActive(true);
        }

        /// <summary>
        /// フレンドリストを閉じた時の処理を行う
        /// </summary>
        public void FriendListViewReset () {
			// Clears the delegate and the back-key target so later presses no longer reach this
			// list once it is closed.
			back_button_.SetDelegate(null);
			android_back_key_.SetSendMessageObject(null, "OnClick");
			back_button_animation_.StartAnimation(1);
			GameSystem.launcher.LauncherBlackActive(false);
			PrefabListDespown();
			friend_list_object_.SetActive (false);
		}

        /// <summary>
        /// フリーライドのタイトルを変える.
        /// </summary>
        /// <param name="visible_title">If set to <c>true</c> visible title.</param>
        public void SetFreeRideTitle(bool visible_title)
        {
            StartCoroutine(SetFreeRideTitleCoroutine(visible_title));
        }

        /// <summary>
        /// フリーライドのタイトルを変える.
        /// </summary>
        /// <param name="visible_title">If set to <c>true</c> visible title.</param>
        private IEnumerator SetFreeRideTitleCoroutine(bool visible_title)
        {
            // The sprite is hidden and set to a size of 100 while its image is swapped. After one
            // frame it is shown and MakePixelPerfect sizes it to the new image.
            title_sprite_.alpha = 0;
            title_sprite_.width = 100;
            title_sprite_.height = 100;
			// false selects "prophecytest_title_00" and true selects "prophecytest_title_01".
			title_sprite_.spriteName = (visible_title == false) ? "prophecytest_title_00" : "prophecytest_title_01";
            yield return 0;
            title_sprite_.alpha = 1;
            title_sprite_.MakePixelPerfect();
        }

        /// <summary>
        /// フレンドリストを生成
        /// </summary>
        /// <param name="friend_data">Friend data list.</param>
        void CreateFriendList(List<AnswerFriendData> friend_data)
        {
			friend_item_list.CreateList(friend_data);
        }

        /// <summary>
        /// フレンドPrefabを破棄.
        /// </summary>
        void PrefabListDespown()
        {
            for (int i = 0; i < friend_trans_list_.Count; i++)
            {
                GameSystem.scene_controller.PoolDespown(friend_trans_list_[i]);
            }
            friend_trans_list_.Clear();
        }

        /// <summary>
        /// 「戻る」ボタンがタッチされた時の処理を行う.
        /// </summary>
        /// <param name="flag">Flag.</param>
		void OnBackButton(int flag)
		{
			// The flag is ignored, so any back press closes the list.
			FriendListViewReset();
		}
    }


}
