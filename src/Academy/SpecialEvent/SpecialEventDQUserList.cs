/*
 * Shows a fixed set of name and id label rows for the users in a BRITENIA response. It can also
 * hide them as a group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.UI;

namespace Academy.SpecialEvent
{
	public class SpecialEventDQUserList : MonoBehaviour
	{
		#region SerializeFeald
		[System.Serializable]
		class UserListItem
		{
			[SerializeField]
			public UILabel name_;

			[SerializeField]
			public UILabel id_;
		}

		[SerializeField]
		private GameObject root_;

		[SerializeField]
		private List<UserListItem> user_list_;
		#endregion

		public void SetVisible(bool visible)
		{
			root_.SetActive(visible);
		}

		/// <summary>
		/// Fills rows in order and blanks the rest. A null list clears every row. Users beyond the
		/// row count are ignored. For example, with three rows and one user, row 0 is filled and
		/// rows 1 and 2 are emptied.
		/// </summary>
		public void SetUsers(List<API.EventBRITENIAInfoAPI.DQUserData> user_data_list)
		{
			if(user_data_list == null)
			{
				user_data_list = new List<API.EventBRITENIAInfoAPI.DQUserData>();
			}
			for(int i = 0; i < user_list_.Count; ++i)
			{
				if(i < user_data_list.Count)
				{
					user_list_[i].name_.text = user_data_list[i].userName;
					user_list_[i].id_.text = user_data_list[i].dqId;
				}
				else
				{
					user_list_[i].name_.text = string.Empty;
					user_list_[i].id_.text = string.Empty;
				}
			}
		}
	}
}
