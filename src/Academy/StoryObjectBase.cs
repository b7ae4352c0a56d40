/*
 * Ties one UILabel and one UISprite together so story code can show, hide and fade them as one.
 * Awake records each component's starting alpha, and alpha scales from those: a base of 0.8 set to
 * 0.5 gives 0.4. Setting text_color keeps the label's current alpha.
 */
using UnityEngine;
namespace Academy {
namespace Story {
public class StoryObjectBase : MonoBehaviour {
  [SerializeField] private UILabel label_;
  [SerializeField] private UISprite sprite_;
  private float label_base_alpha_;
  private float sprite_base_alpha_;

  public bool visible {
    set {
      label_.enabled = value;
      sprite_.enabled = value;
    }
  }

  public float alpha {
    set {
      label_.alpha = label_base_alpha_ * value;
      sprite_.alpha = sprite_base_alpha_ * value;
    }
  }

  public float text_alpha {
    get { return label_.alpha; }
  }

  public float sprite_alpha {
    get { return sprite_.alpha; }
  }

  public Color text_color {
    get { return label_.color; }
    set {
      // Uses the current label alpha so that a colour change does not undo a fade.
      value.a = label_.alpha;
      label_.color = value;
    }
  }

  public string text {
    get { return label_.text; }
    set { label_.text = value; }
  }

  void Awake() {
    label_base_alpha_ = label_.alpha;
    sprite_base_alpha_ = sprite_.alpha;
  }

  void OnDestroy() {
    // セットされたオブジェクトがDestroyされると解除される。
    label_ = null;
    sprite_ = null;
  }
}
} // namespace Story
} // namespace Academy
