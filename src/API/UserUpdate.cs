/*
 * Reply carrying a user_info, an empty subclass of UserInformation.
 */
using UnityEngine;
using LitJson;

namespace API
{
	public class UserUpdate : BaseAPIResponse
	{
		public UserInfo user_info;
	}

	public class UserInfo : UserInformation
	{		
	}
}
