// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform, PlayGamesLocalUser, BasicApi): never signed in; every request answers at once without reaching Play Games.
using System;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static readonly PlayGamesPlatform instance_ = new PlayGamesPlatform();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return instance_; }
		}

		public static PlayGamesPlatform Activate()
		{
			return instance_;
		}

		/// <summary>
		/// Reports nothing: the callback gets false, as for a user who is not signed in.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void SignOut()
		{
		}
	}

	public class PlayGamesLocalUser
	{
		/// <summary>
		/// Answers SignInRequired with empty stats.
		/// </summary>
		public void GetStats(Action<BasicApi.CommonStatusCodes, BasicApi.PlayerStats> callback)
		{
			callback(BasicApi.CommonStatusCodes.SignInRequired, new BasicApi.PlayerStats());
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		SuccessCached = -1,
		Success = 0,
		SignInRequired = 4,
	}

	public class PlayerStats
	{
		/// <summary>
		/// -1: unknown, as no stats are ever loaded.
		/// </summary>
		public int DaysSinceLastPlayed
		{
			get { return -1; }
		}

		public bool HasDaysSinceLastPlayed()
		{
			return DaysSinceLastPlayed != -1;
		}
	}
}
