/*
 * Shows one prophecy question with its answer list, category art and the teacher image. Initialize
 * fills the labels and sprites from a ProphecyData, and AnswerListGridSet lays out the answer
 * grid. LoadBackTexture preloads the background texture while the panel is invisible.
 * AnswerPanelJyanActiveSet shows or hides the teacher image, starting its texture load or
 * cancelling one in progress through loading_.
 */
using UnityEngine;
using System.Collections;
using Academy.GameData;
using System;
using LitJson;
using Academy.Prophecy;
using Academy.Common;

namespace Academy.Answer
{
    public class AnswerPanel : MonoBehaviour
    {

        // リストのマスのサイズ
        private const float cell_width_ = 280;
        private const float cell_height_ = 110;

        // 質問テキスト
        [SerializeField]
        private UILabel question_label_;
        [SerializeField]
        private UISprite category_sprite_;
        [SerializeField]
        private UISprite category_line_;
        [SerializeField]
        private SpriteNumber index_sprite_num_;
        [SerializeField]
        private UILabel jyan_label_;

        [SerializeField]
        private SetBinderTexture jyan_binder_;

        [SerializeField]
        private Transform answer_list_trans_;

        // シーケンス対象のグリッド
        [SerializeField]
        private UIGrid ui_grid_;

        [SerializeField]
        private BinderFile binders_;

        [SerializeField]
        private UIPanel ui_panel_;

        [SerializeField]
        private FrendProphecyButton friend_button_;
        /// <summary>
        /// フレンド授かるボタン
        /// </summary>
        public FrendProphecyButton friend_button
        {
            get
            {
                return friend_button_;
            }
        }


        [SerializeField]
        private AnswerFriendButtonBalloon friend_button_balloon_;
        /// <summary>
        /// フレンド授かるボタンの吹き出し
        /// </summary>
        public AnswerFriendButtonBalloon friend_button_balloon
        {
            get
            {
                return friend_button_balloon_;
            }
        }

  

        private ProphecyData question_data_;
        /// <summary>
        /// The inner texture-load enumerator while it runs, or null when idle; the same object is
        /// given to StartCoroutine, so StopCoroutine(loading_) can cancel that exact load.
        /// </summary>
        private IEnumerator loading_;
        

        public Transform answer_list_trans
        {
            get
            {
                return answer_list_trans_;
            }
        }

        public void Initialize(ProphecyData data)
        {

            jyan_label_.text = GameTextBank.GameTextList.GetTable("AnswerOn", "ANSWERON_JAN_TEXT_02").text;
            question_data_ = data;
            // NGUI color markup draws the title in black, and [-] ends the color.
            question_label_.text = "[000000]" + question_data_.test_title + "[-]";
            index_sprite_num_.SetNum(question_data_.index);

            // Category is 1-based but sprite suffixes start at 0; category 3 gives
            // "prophecytest_bar2_02" and "prophecytest_genre_02".
            category_line_.spriteName = "prophecytest_bar2_0" + (question_data_.category - 1).ToString();
            category_sprite_.spriteName = "prophecytest_genre_0" + (question_data_.category - 1).ToString();
            // Resizes the widget to the native size of the newly chosen genre sprite.
            category_sprite_.MakePixelPerfect();
        }

        /// <summary>
        /// 予言用のパネルの.ActiveSetを外部から取る為に使用するメソッド
        /// </summary>
        /// <param name="active"></param>
        public void AnswerPanelActiveSet(bool active)
        {
            gameObject.SetActive(active);
        }

        /// <summary>
        /// ジャン画像の表示非表示を切り替える
        /// </summary>
        /// <param name="active"></param>
        public void AnswerPanelJyanActiveSet(bool active)
        {
            jyan_binder_.gameObject.SetActive(active);
			// Showing starts a fresh load; hiding cancels only a load already handed to
			// StartCoroutine, not one still waiting inside LoadTexture.
			if(active)
			{
				StartCoroutine(LoadTexture());
			}
			else if(loading_ != null)
			{
				StopCoroutine(loading_);
				loading_ = null;
			}
        }

        public IEnumerator LoadBackTexture()
        {

            // The object must be active for StartCoroutine to run; alpha 0 keeps it invisible
            // meanwhile.
            gameObject.SetActive(true);
            ui_panel_.alpha = 0;
            string filename = TextureList.GetFileName(binders_.tag_);
            yield return StartCoroutine(binders_.binder_.LoadTexture(filename, p =>
            {
                p.Apply();

            }));
            // Restores visibility and leaves the panel inactive once the texture is in place.
            ui_panel_.alpha = 1;
            gameObject.SetActive(false);



        }

        IEnumerator LoadTexture()
        {
            // Waits at least one frame, then until the binder object is active.
            do
            {
                yield return 0;
            }
            while(!jyan_binder_.gameObject.activeSelf);
			// Stops any earlier load so two loads never write to the same binder.
			if(loading_ != null)
			{
				StopCoroutine(loading_);
				loading_ = null;
			}
            
            loading_ = jyan_binder_.LoadTexture(TextureList.GetFileName("TEACHER_JEAN"), p =>
            {
                p.Apply();
            });

            yield return StartCoroutine(loading_);

			// Cleared on completion so a later hide does not try to stop a finished enumerator.
			loading_ = null;
        }

        public void JyanSlideInAnima()
        {

        }

        /// <summary>
        /// backトップ＞回答一覧＞backの時にRepositionで直してしまうと正常の位置に戻らない
        /// 初期化も同じ
        /// </summary>
        public void AnswerListGridSet()
        {
            //セルの大きさを設定しておく
            ui_grid_.cellWidth = cell_width_;
            ui_grid_.cellHeight = cell_height_;

            // Vertical arrangement with maxPerLine 4 fills columns of four rows; six answers give
            // one column of four, then a second column of two at x = 280.
            ui_grid_.arrangement = UIGrid.Arrangement.Vertical;
            ui_grid_.maxPerLine = 4;
            ui_grid_.Reposition();
        }

        /// <summary>
        /// Pairs a TextureList tag with the binder that receives its texture. It is serializable so
        /// both can be set in the inspector.
        /// </summary>
        [Serializable]
        private struct BinderFile
        {
            public string tag_;
            public SetBinderTexture binder_;
        }
    }


}
