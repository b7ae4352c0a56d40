/*
 * Shows a planned amethyst cost next to the player's current amethyst total, and can move the cost
 * display onto either a left or a right anchor.
 */
using UnityEngine;

namespace Academy.ArcanaBattle.BattleSelect
{
	public class TarotAmethyst : MonoBehaviour {
		[SerializeField]
		public UILabel tarot_amethyst_use_;
		[SerializeField]
		public UILabel tarot_amethyst_now_;
		[SerializeField]
		public Transform tarot_amethyst_use_root_;
		[SerializeField]
		public Transform use_right_offset_;
		[SerializeField]
		public Transform use_left_offset_;

		public void SetAmethystNum(int use_num) {
			tarot_amethyst_use_.text = use_num.ToString();
			tarot_amethyst_now_.text = GameSystem.user.item_data.amethyst.ToString ();
		}
		public void SetUsePosition(bool right) {
			// Passing false keeps local values instead of world position, so after zeroing the
			// display sits exactly on the chosen anchor.
			tarot_amethyst_use_root_.SetParent((!right) ? use_left_offset_ : use_right_offset_,false);
			tarot_amethyst_use_root_.localPosition = Vector3.zero;
		}
	}
}
