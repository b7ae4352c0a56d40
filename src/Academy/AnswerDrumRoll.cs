/*
 * Turns a row of digit reels into one multi-digit number and sets that number back onto the reels,
 * with each reel at a given index counting as one decimal place. Arrow buttons spin a single reel
 * through ArrowButtonPush. The layer methods pass input-layer changes on to every arrow button.
 * Awake must wire the buttons before the reels are used, and Start adds the handlers that turn
 * centering back on after a scroll.
 */
using UnityEngine;

namespace Academy
{
namespace Prophecy
{
	public class AnswerDrumRoll : MonoBehaviour
	{
		[SerializeField]
		private AnswerDrumRollNum[] drum_roll_num_ = null;

		[SerializeField]
		private Academy.UI.ButtonTemplate[] up_button_ = null;
		[SerializeField]
		private Academy.UI.ButtonTemplate[] down_button_ = null;

		[SerializeField]
		private float spring_strength_ = 12.0f;

		public void InitializeScrollView()
		{
			// Each reel's parent must hold a UIScrollView and the reel itself a UICenterOnChild;
			// when scrolling stops, centering is enabled again so the reel snaps to a digit.
			for (int i = 0; i < drum_roll_num_.Length; ++i)
			{
				UIScrollView scroll_view = drum_roll_num_[i].transform.parent.GetComponent<UIScrollView>();
				UICenterOnChild center_on_child = drum_roll_num_[i].GetComponent<UICenterOnChild>();

				scroll_view.onStoppedMoving += delegate
				{
					if (center_on_child.enabled == false)
					{
						center_on_child.enabled = true;
					}
				};
			}
		}

		public int GetDrumNum()
		{
			string ret_string = string.Empty;

			// Walks from the last reel down to index 0, so index 0 is the ones digit: reels
			// [3,2,1] build "123" and return 123.
			for (int i = (drum_roll_num_.Length - 1); i >= 0; --i)
			{
				ret_string += drum_roll_num_[i].GetCenterNum();
			}

			return int.Parse(ret_string);
		}
		public void DrumNumSet(int num)
		{
			// Left-pads with zeros to one digit per reel; with 3 reels, 42 becomes "042", so reel
			// 2 gets 0, reel 1 gets 4 and reel 0 gets 2.
			string padd_num = num.ToString().PadLeft(drum_roll_num_.Length, '0');

			int array_num = drum_roll_num_.Length - 1;

			for (int i = 0; i < drum_roll_num_.Length; ++i)
			{
				drum_roll_num_[array_num].NumSet(int.Parse(padd_num.Substring(i, 1)));
				--array_num;
			}
		}
		public void DrumNumSetImmediate(int num)
		{
			for (int i = 0; i < drum_roll_num_.Length; ++i)
			{
				// Raises the spring a thousandfold so the reels jump to the new digits, then
				// restores the configured strength afterwards.
				drum_roll_num_[i].springStrength = spring_strength_ * 1000.0f;
			}

			DrumNumSet(num);

			for (int i = 0; i < drum_roll_num_.Length; ++i)
			{
				drum_roll_num_[i].springStrength = spring_strength_;
			}
		}

		public void ResetLayer()
		{
			for (int i = 0; i < up_button_.Length; ++i)
			{
				up_button_[i].ResetLayer();
			}
			for (int i = 0; i < down_button_.Length; ++i)
			{
				down_button_[i].ResetLayer();
			}
		}

		public void OutLayer()
		{
			for (int i = 0; i < up_button_.Length; ++i)
			{
				up_button_[i].OutLayer();
			}
			for (int i = 0; i < down_button_.Length; ++i)
			{
				down_button_[i].OutLayer();
			}
		}

		private void ArrowButtonPush(int num)
		{
			// 音声再生
			CRI.AtomAudioPlayer.Play("PROPHECY_DRUMROLL", false, false);

			// The sign picks the direction and the size is a 1-based reel index: -2 turns reel 1
			// down, 3 turns reel 2 up.
			if (num < 0)
			{
				num *= -1;
				drum_roll_num_[num - 1].ReelNumMove(false);
			}
			else
			{
				drum_roll_num_[num - 1].ReelNumMove(true);
			}
		}


		// Use this for initialization
		private void Awake()
		{
			// Uses the up-button count for both arrays, so down_button_ needs at least as many
			// entries; button i reports i+1 for up and -(i+1) for down.
			for (int i = 0; i < up_button_.Length; ++i)
			{
				up_button_[i].SetDelegate(this.ArrowButtonPush);
				up_button_[i].return_flag = (i + 1);
				down_button_[i].SetDelegate(this.ArrowButtonPush);
				down_button_[i].return_flag = -(i + 1);
			}
		}
		void Start()
		{
			InitializeScrollView();
		}
	}
}
}
