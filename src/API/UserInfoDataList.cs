/*
 * The my-room user info reply. It holds badge counts and flags, totals and rates for predictions
 * and battles, and rankings. It also holds per-category int arrays and nested weekly, big-arcana,
 * student and launcher data.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// マイルームのユーザー情報
	/// </summary>
	[Serializable] public class UserInfoDataList : BaseAPIResponse
	{
		public bool backupFlag;
		public int battleBadge;
		public int friendBadge;
		public int storyBadge;
		public int newPredictionBadge;
		public int answerWaitBadge;
		public int presentBadge;
		public bool classBadge;
		public int bannerSec;
		public string BannerUrl;
		public int loginCnt;
		public int totalPrediction;
		public int hittimes;
		public float hitrate;
		public int successtimes;
		public int totalBattle;
		public int arcanaCaptureCnt;
		public int subdualtimes;
		public int mutantsubdualtimes;
		public int friendsubdualtimes;
		public int classMaxRanking;
		public int maxRanking;
		public int rareGachaCnt;
		public float bestHitMagnification;
		public int bestRecordRanking;
		public int privatePoint;
		public int privateRanking;
		public int classPoint;
		public int classRanking;
		public float successHitRate;
		// Per category: [0] answers, [1] hits, [2] confident answers.
		public int[] currentEvents;
		public int[] politics;
		public int[] gourmet;
		public int[] hobby;
		public int[] non;
		public int[] sport;
		public int[] Entertainment;
		public int[] anime;
		public WeeklyInfo weekly_info;
		public bool bigArcanaFound;
		public BigArcanaData bigArcana;
		public string information;
		/// <summary>
		/// A single SpecialStudent object rather than a list, despite the plural field name.
		/// </summary>
		public SpecialStudent specialStudents;
		public UserInformation user_info;
		public List<LauncherInfoData> add_launcher;
		public int moonFragmentArtemisGacha;
		public int ticketNormalGacha;
		public bool shopBadge;
		/// <summary>
		/// Reward entries of type SpecialBonusReward.
		/// </summary>
		public List<SpecialBonusReward> presentList;

		/// <summary>
		/// 週間成績
		/// </summary>
		[Serializable] public class WeeklyInfo
		{
			public string startDate;
			public string endDate;
			/// <summary>
			/// Weekly hitrate is an int, unlike the float hitrate on the outer class, so fractional
			/// rates do not fit here.
			/// </summary>
			public int hitrate;
			public int successtimes;
			public int nowRecord;
		}

		/// <summary>
		/// 出現中の大アルカナ
		/// </summary>
		[Serializable] public class BigArcanaData
		{
			public int id;
			public int hp;
			/// <summary>
			/// Held as a long so the time value is not limited to the int range.
			/// </summary>
			public long appearTimeEndUNIXTime;
		}
	}
}
