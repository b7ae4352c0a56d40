// Stand-in for the Google Play services Java wrappers (Com.Google.Android.Gms...) that the Play Games plug-in declares and src/Com/ refers to: plain types with no Java behind them.
namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}

	public class GoogleApiClient
	{
	}

	public class PendingResult<R>
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
