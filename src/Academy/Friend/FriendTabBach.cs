/*
 * Hides a small tab badge when its count label is zero or less, and otherwise shows it, placed for
 * an active or inactive tab.
 */
using UnityEngine;

//---------------------------------------------------
// Academy Friend Tab
//
// タブ背景(小)
//---------------------------------------------------

namespace Academy.Friend
{
	public class FriendTabBach : MonoBehaviour
	{
		[SerializeField] private UISprite	back_sprite_;
		public UISprite						back_sprite	{ get{ return back_sprite_; } }

		[SerializeField] private UILabel	back_count_label_;
		public UILabel						back_count_label	{ get{ return back_count_label_; } }

		//----- method -----

		// タブ切り替え時の動作
		public void SetActiveTabBach(bool in_active)
		{
			// The label text must parse as an integer or int.Parse throws; e.g. "3" shows the
			// badge, while "0" or "-1" hides it.
			if( int.Parse(back_count_label_.text) > 0 )
			{
				SetActive(true);	//新着お知らせ件数が 0 の時は出さないようにする

				if(in_active)
				{
					back_sprite_.transform.localPosition = new Vector3(70.0f,35.0f,0.0f);
					back_sprite_.transform.localScale = Vector3.one;
					back_sprite_.color = Color.white;
					back_count_label_.color = Color.white;
				}
				else
				{
					// Only the position changes here, so scale and colors keep whatever values
					// they had before.
					back_sprite_.transform.localPosition = new Vector3(50.0f,30.0f,0.0f);
				}
			}
			else
			{
				SetActive(false);
			}
		}

		// 表示・非表示を切り替える
		public void SetActive(bool in_active)
		{
			gameObject.SetActive(in_active);
		}
	}
}
