using UnityEngine;
using Academy;

namespace Academy
{
	namespace ArcanaBattle
	{
		namespace BattleSelect
		{
			/// <summary>
			/// One member row of a friend team log: the member's order, name, level and class.
			/// </summary>
			public class FriendMajorMemberItem : MonoBehaviour
			{
				[SerializeField]
				private UIWidget bg_;
				[SerializeField]
				private UILabel no_label_;
				[SerializeField]
				private UILabel name_label_;
				[SerializeField]
				private UILabel level_label_;
				[SerializeField]
				private UILabel class_label_;

				/// <summary>
				/// Row height; the list sets it to its grid's cell height.
				/// </summary>
				public int height
				{
					get { return bg_.height; }
					set { bg_.height = value; }
				}

				public void set(API.FriendMajorEntryUser in_member, int in_index)
				{
					// Rows are numbered from 1.
					no_label_.text = (in_index + 1).ToString();
					name_label_.text = in_member.name;
					level_label_.text = in_member.level.ToString();
					class_label_.text = in_member.classId.ToString();
				}
			}
		}
	}
}
