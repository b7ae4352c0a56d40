/*
 * Fills one reward row's title, icon and labels from values the caller passes in, with no state
 * kept between calls. The number and unit labels use a format string looked up by tag in the
 * "Popup" text table.
 */
using UnityEngine;

namespace Academy.MyRoom {
  public class RewardUIItem : MonoBehaviour {
    private const string NUM_UNIT_TEXT_SCENE_NAME = "Popup";

    [SerializeField]
    private UILabel title_label_;
    [SerializeField]
    private UISprite icon_sprite_;
    [SerializeField]
    private UILabel reward_detail_label_;
    [SerializeField]
    private UILabel reward_num_label_;
    [SerializeField]
    private UILabel reward_unit_label_;

    public void SetTitleLabel(string in_title) {
      title_label_.text = in_title;
    }

    public void SetIconSprite(int in_item_id) {
      // "D2" pads to at least two digits: id 5 gives "my_icn_05", while 123 stays "my_icn_123".
      icon_sprite_.spriteName = "my_icn_" + in_item_id.ToString("D2");
    }

    public void SetRewardDetaileLabel(string in_detail) {
      reward_detail_label_.text = in_detail;
    }

    public void SetRewardNumLabel(int in_num, string in_tag) {
      // The looked-up text is the format string, and in_num fills its {0} slot.
      reward_num_label_.text = string.Format(
          GameTextBank.GameTextList.GetTable(NUM_UNIT_TEXT_SCENE_NAME, in_tag).text, 
          in_num);
    }

    public void SetRewardUnitLabel(string in_unit, string in_tag) {
      reward_unit_label_.text = string.Format(
          GameTextBank.GameTextList.GetTable(NUM_UNIT_TEXT_SCENE_NAME, in_tag).text, 
          in_unit);
    }

    public void SetActive(bool in_active) {
      // This hides or shows the whole row object, not just its labels.
      gameObject.SetActive(in_active);
    }
  }
}
