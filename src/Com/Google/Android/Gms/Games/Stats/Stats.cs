/*
 * Declares player statistics interfaces. Stats.loadPlayerStats takes an API client and a
 * force-reload flag and returns a pending result, and a load result exposes PlayerStats session,
 * purchase and spend figures.
 */
namespace Com.Google.Android.Gms.Games.Stats
{
	public interface PlayerStats
	{
		float getAverageSessionLength();
		float getChurnProbability();
		int getDaysSinceLastPlayed();
		int getNumberOfPurchases();
		int getNumberOfSessions();
		float getSessionPercentile();
		float getSpendPercentile();
		float getSpendProbability();
	}

	public interface Stats
	{
		/// <summary>
		/// The pending result is typed by Stats_LoadPlayerStatsResultObject, not by the
		/// Stats_LoadPlayerStatsResult interface declared below.
		/// </summary>
		Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient apiClient, bool forceReload);
	}

	public interface Stats_LoadPlayerStatsResult : Com.Google.Android.Gms.Common.Api.Result
	{
		PlayerStats getPlayerStats();
	}
}
