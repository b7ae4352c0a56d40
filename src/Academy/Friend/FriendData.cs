/*
 * Holds one friend entry for display: the received list fields plus display values such as rank,
 * view mode, list type, colour id, sort type and hit rate. SetFriendData copies the received
 * fields one by one and stamps the copy time.
 */
using UnityEngine;
using System;
using Academy.UI;
using Academy.Friend;
using Academy;
using Academy.Common;

namespace Academy.Friend{
	//-----------
	//フレンド表示用のデータ格納クラス
	[Serializable]public class FriendData :API.FriendInformationData.FriendListData{
		public int rank;//ランキング
		public int view_mode;
		public int list_type;
		public int class_color_id;//属性を示す色
		public FriendListObject.SortType sort_type = FriendListObject.SortType.kFriendBigArcana;

		public float hit_rate_;//当選確率
		public float elapsed_time;
		public void SetFriendData(int in_list_type, API.FriendInformationData.FriendListData in_data){
			list_type		= in_list_type;
			//フレンドリスト用のデータ
			friendInfo = in_data.friendInfo;
			charaMakeData = in_data.charaMakeData;
			level = in_data.level;
			name = in_data.name;
			lastLoginDate = in_data.lastLoginDate;
			friendRegistDate = in_data.friendRegistDate;
			friendId = in_data.friendId;
			equipment = in_data.equipment;
			friend = in_data.friend;
			ranking = in_data.ranking;
			//IE:大アルカナ
			friendBigArcana = in_data.friendBigArcana;
			//IE:大アルカナ統合したデータ用
			toDayFriendBigArcanaData = in_data.toDayFriendBigArcanaData;

			// Time.realtimeSinceStartup gives seconds since startup, unaffected by time scale.
			elapsed_time = Time.realtimeSinceStartup;
		}
	}
}
