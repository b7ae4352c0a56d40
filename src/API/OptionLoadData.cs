/*
 * Settings as the server holds them: three push-notice flags, a wished big arcana list in one
 * string, and a schedule list.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 設定
	/// </summary>
	[Serializable] public class OptionLoadData
	{
		public int bigArcanaPushNoticeFlag;
		public int friendBigArcanaPushNoticeFlag;
		public int openAnswerPushNoticeFlag;
		public string wishBigArcanaAppearList;
		public List<BigArcanaSchedule> scheduleList = new List<BigArcanaSchedule>();
	}
}
