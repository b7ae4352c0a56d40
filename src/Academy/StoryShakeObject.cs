/*
 * Shakes its own transform around the local position captured at ShakeStart. Each Update applies a
 * random offset whose range shrinks linearly with the time left, and shaking stops once the time
 * reaches zero. trans_ is set in Start, so ShakeStart must not run before Start.
 */
using UnityEngine;

namespace Academy {
namespace Story {
public class StoryShakeObject : MonoBehaviour {
  private Transform trans_;
  private Vector3 last_position_;
  private Vector3 shake_power_;
  private float shake_max_time_;
  private float shake_time_;
  public enum ShakeType {
    kShakeTypeNone = 0,
    kShakeTypeVertical,
    kShakeTypeHorizontal,
    kShakeTypeRandom
  }
  public bool is_shake { get; private set; }

  public void ShakeStart(ShakeType shake_type, float shake_power, float shake_time) {
    // スケールで逆算
    shake_power *= 1f / trans_.lossyScale.x;
    switch (shake_type) {
    case ShakeType.kShakeTypeNone:
      // Stopping clears is_shake without another Update step.
      is_shake = false;
      return;
    case ShakeType.kShakeTypeVertical:
      shake_power_ = new Vector3(0f, shake_power, 0f);
      break;
    case ShakeType.kShakeTypeHorizontal:
      shake_power_ = new Vector3(shake_power, 0f, 0f);
      break;
    case ShakeType.kShakeTypeRandom:
      // Random shakes both x and y with the same power.
      shake_power_ = new Vector3(shake_power, shake_power, 0f);
      break;
    }
    shake_time_ = shake_time;
    shake_max_time_ = shake_time;
    last_position_ = trans_.localPosition;
    Debug.LogFormat("ShakeStart() name:{3}\n pow_x:{0}, pow_y:{1}, time:{2}", shake_power_.x, shake_power_.y, shake_time_, name);
    is_shake = true;
  }

  public void ShakeFinish() {
    ShakeStart(ShakeType.kShakeTypeNone, 0f, 0f);
  }

  void Start() {
    trans_ = transform;
  }

  void Update() {
    if (is_shake) {
      // Runs from 1 at the start down to 0.
      float ratio = shake_time_ / shake_max_time_;
      Vector3 requestPos = Vector3.zero;
      // Range(0, p*r) minus p*r/2 gives an offset within ±p*r/2; a power of 20 at ratio 0.5 gives
      // ±5.
      requestPos.x = Random.Range(0f, shake_power_.x * ratio) - shake_power_.x * ratio / 2.0f;
      requestPos.y = Random.Range(0f, shake_power_.y * ratio) - shake_power_.y * ratio / 2.0f;
      trans_.localPosition = last_position_ + requestPos;
      // 0秒になった瞬間シェイクを切る
      is_shake = !(shake_time_ == 0f);
      shake_time_ = Mathf.Max(shake_time_ - Time.deltaTime, 0f);
    }
  }
}
} // namespace Story
} // namespace Academy
