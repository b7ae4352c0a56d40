/*
 * Fills a scrollable popup with two parallel text columns, names and vote counts, and sizes
 * everything to the text. Each label is re-measured for its new text. Its touch collider then
 * takes the configured column width and the measured label height, so the whole list area can be
 * dragged. The slider appears only when the name list is taller than the scroll view's panel.
 */
using UnityEngine;

namespace Academy.SpecialEvent {
    /// <summary>
    /// イベント公開用投票結果画面
    /// </summary>
    public class SpecialEventVoteConfirmPop : UnityEngine.MonoBehaviour {

        [SerializeField] private UILabel name_list_label_;
        [SerializeField] private UILabel vote_number_list_label_;
        [SerializeField] private BoxCollider name_list_collider_;
        [SerializeField] private BoxCollider vote_number_list_collider_;
        [SerializeField] private UIScrollView list_scroll_view_;
        [SerializeField] private UISlider list_slider_;

        [SerializeField] private float name_list_width_;
        [SerializeField] private float vote_number_list_width_;

        private UIPanel scroll_view_panel_ = null;

        public SpecialEventVoteConfirmPop() {}

        public void SetData(string name_list_text = null, string vote_number_list=null) {
            name_list_label_.text = name_list_text;
            // The height is cleared before MakePixelPerfect so the label is re-measured for the
            // new text instead of keeping its old size.
            name_list_label_.height = 0;
            name_list_label_.MakePixelPerfect();

            vote_number_list_label_.text = vote_number_list;
            vote_number_list_label_.height = 0;
            vote_number_list_label_.MakePixelPerfect();

            name_list_collider_.size = new Vector3(name_list_width_, name_list_label_.height, 1);
            vote_number_list_collider_.size = new Vector3(vote_number_list_width_, vote_number_list_label_.height, 1);
            // The scroll view's panel is looked up on the first call and cached for later ones.
            if (scroll_view_panel_ == null) { 
                scroll_view_panel_ = list_scroll_view_.GetComponent<UIPanel>();
            }

            // Scroll position goes back to the start for the new content, after the colliders have
            // their new sizes.
            list_scroll_view_.ResetPosition();

            // Only the name column's height is compared; for example, a 400-high panel with a
            // 520-high name list shows the slider.
            list_slider_.gameObject.SetActive(scroll_view_panel_.height < name_list_collider_.size.y);
        }

        void OnDestory() {
            name_list_label_ = null;
            vote_number_list_label_ = null;
            name_list_collider_ = null;
            list_scroll_view_ = null;
            list_slider_ = null;
            scroll_view_panel_ = null;
        }
    }
}
