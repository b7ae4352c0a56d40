/*
 * Wraps one digit reel, whose children are named by their digit, around a UICenterOnChild that
 * centers the shown digit. It sets, reads and steps the digit by child index, and it can change
 * the spring strength.
 */
using UnityEngine;

namespace Academy
{
namespace Prophecy
{
	public class AnswerDrumRollNum : MonoBehaviour
	{
		[SerializeField]
		private UICenterOnChild reel_center_ = null;
		private Transform[] reel_transform_ = null;


		public float springStrength
		{
			set
			{
				reel_center_.springStrength = value;
			}
			get
			{
				return reel_center_.springStrength;
			}
		}

		public Transform[] reel_transform
		{
			get
			{
				// Built lazily from the children in transform order, so child index n must be the
				// child named n.
				if (reel_transform_ == null)
				{
					SetReel();
				}
				return reel_transform_;
			}
		}


		public void NumSet(int num)
		{
			reel_center_.Recenter();
			reel_center_.CenterOn(reel_transform[num]);
		}

		public int GetCenterNum()
		{
			// Returns 0 when nothing is centered yet; otherwise the centered child's name must
			// parse as an integer.
			if (reel_center_.centeredObject == null)
			{
				return 0;
			}

			return int.Parse(reel_center_.centeredObject.name);
		}

		public void ReelNumMove(bool up_move)
		{
			// Needs a centered child. Steps wrap around, e.g. with 10 children, up from 9 gives 0
			// and down from 0 gives 9.
			int now_num = int.Parse(reel_center_.centeredObject.name);

			if (up_move)
			{
				++now_num;
				if (now_num >= reel_transform.Length)
				{
					now_num = 0;
				}
			}
			else
			{
				--now_num;
				if (now_num < 0)
				{
					now_num = (reel_transform.Length - 1);
				}
			}
			reel_center_.CenterOn(reel_transform[now_num]);
		}

		public void CenterFinished()
		{
			reel_center_.enabled = true;
		}


		private void SetReel()
		{
			int i = 0;

			reel_transform_ = new Transform[transform.childCount];

			foreach (Transform temp_obj in transform)
			{
				reel_transform_[i] = temp_obj;
				++i;
			}

			// Hooks the end of each centering move to turn reel_center_ back on.
			reel_center_.onFinished = this.CenterFinished;
		}
	}
}
}
