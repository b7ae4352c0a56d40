/*
 * Shows the sprite and count label only while the count is positive, and redraws whenever the
 * user's present badge count changes.
 */
using UnityEngine;
using Academy;
namespace Academy {
  namespace Common {
    public class PresentBadge : BadgeNum {
      [SerializeField]
      UISprite sprite_ = null;

      /// <summary>
      /// Starts at 0, so a user count of 0 does not trigger a redraw from Update.
      /// </summary>
      private int last_present_badge_ = 0;

      public override void BadgeActiveSet( bool in_active ) {
        sprite_.enabled = in_active;
        badge_num_label_.enabled = in_active;
      }

      public override void BadgeNumSet(int in_num) {
        base.BadgeNumSet(in_num);
        last_present_badge_ = in_num;
        // For example, 3 shows the badge, while 0 or any negative count hides it.
        var active = (in_num > 0 ? true : false);
        BadgeActiveSet(active);
      }

      void Update() {
        // バッジが更新されたか調査し、更新されていれば再描画する
        if (last_present_badge_ != GameSystem.user.user_info.presentBadge) {
          BadgeNumSet(GameSystem.user.user_info.presentBadge);
        }
      }


    }
  }
}
