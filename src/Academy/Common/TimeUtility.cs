/*
 * Converts between Unix seconds and DateTime, and maps weekdays to single-character Japanese
 * labels.
 */
using System;
namespace Academy.Common
{
	public static class TimeUtility
	{
		public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public static long Now()
		{
			return TimeUtility.FromDateTime(DateTime.UtcNow);
		}
		public static DateTime FromUnixTime(long in_unix_time)
		{
			DateTime unix_epoch = TimeUtility.UNIX_EPOCH;
			// The result is in local time, not UTC.
			return unix_epoch.AddSeconds((double)in_unix_time).ToLocalTime();
		}
		public static long FromDateTime(DateTime in_date_time)
		{
			// ToUniversalTime treats a DateTime of Unspecified kind as local time. The cast to
			// long drops fractional seconds, truncating toward zero.
			double totalSeconds = (in_date_time.ToUniversalTime() - TimeUtility.UNIX_EPOCH).TotalSeconds;
			return (long)totalSeconds;
		}
		public static string GetWeekToString(DayOfWeek in_week)
		{
			switch (in_week)
			{
			case DayOfWeek.Sunday:
				return "日";
			case DayOfWeek.Monday:
				return "月";
			case DayOfWeek.Tuesday:
				return "火";
			case DayOfWeek.Wednesday:
				return "水";
			case DayOfWeek.Thursday:
				return "木";
			case DayOfWeek.Friday:
				return "金";
			case DayOfWeek.Saturday:
				return "土";
			// Returns null only for values outside the DayOfWeek range.
			default:
				return null;
			}
		}
		public static string GetWeekToString(DateTime in_date_time)
		{
			return TimeUtility.GetWeekToString(in_date_time.DayOfWeek);
		}
	}
}
