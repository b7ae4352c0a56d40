/*
 * Closes the story back log. Start routes the Android back key to the button's OnClick and
 * registers EndBackLog. EndBackLog shows the text window and slides the back log root to its base
 * x with iTween. When the slide ends, OnComplete tells the back log to finish closing, and
 * OnDestroy unhooks the back key and delegate.
 */
using UnityEngine;
using Academy.UI;
namespace Academy {
namespace Story {
public class StoryReturnToButton : MonoBehaviour {
  [SerializeField] private ButtonTemplate button_;
  [SerializeField] private TextWindow text_window_;
  [SerializeField] private AndroidBackKey back_key_;
  [SerializeField] private float slide_time_ = 0.5f;
  private StoryBackLog back_log_;

  /// <summary>
  /// The flag (1 or 0) and the collider are set together; the getter reads only the collider.
  /// </summary>
  public bool enabled_button {
    get { return button_.collider.enabled; }
    set {
      button_.flag = value ? 1 : 0;
      button_.collider.enabled = value;
    }
  }

  void EndBackLog(int f) {
    // Ignored while the back log is busy, so a repeated tap does not start a second slide.
    if (!back_log_.is_busy) {
      text_window_.root.SetActive(true);
      back_log_.BeforeSlideSetup(false, false);
      // Stops any running move tween on the root before the new one starts.
      iTween.Stop(back_log_.root, "move");
      var val = new System.Collections.Hashtable();
      val.Add("x", back_log_.base_trans_pos_x);
      val.Add("time", slide_time_);
      val.Add("islocal", true);
      // iTween sends the method name given here to oncompletetarget, which is this object's
      // OnComplete.
      val.Add("oncomplete", "OnComplete");
      val.Add("oncompletetarget", gameObject);
      val.Add("easetype", iTween.EaseType.easeOutQuart);
      iTween.MoveTo(back_log_.root, val);
    }
  }

  void OnComplete() {
    back_log_.OnCloseLogComplete();
  }

  void Start() {
    back_log_ = text_window_.back_log;
    back_key_.SetSendMessageObject(button_.gameObject, "OnClick");
    GameSystem.button_controller.RemoveButtonList(button_);
    button_.SetDelegate(new ButtonTemplate.DelegateFlag(EndBackLog));
  }

  void OnDestroy() {
    // Passes null so the back key no longer sends OnClick to this button after it is destroyed.
    back_key_.SetSendMessageObject(null, "OnClick");
    button_.DelegateClear();
    back_key_ = null;
    button_ = null;
    text_window_ = null;
    back_log_ = null;
  }
}
} // namespace Story
} // namespace Academy
