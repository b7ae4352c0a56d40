// Stand-in for the SmartBeat crash-report SDK's SmartBeat class: records nothing and sends no report.
namespace SmartBeat
{
	public class SmartBeat
	{
		public static void init(string appKey, bool enabled)
		{
		}

		public static void onPause(bool pause)
		{
		}
	}
}
