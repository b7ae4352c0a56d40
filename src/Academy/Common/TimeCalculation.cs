/*
 * Splits the time left until a Unix end time (in seconds) into hours, minutes, seconds and
 * milliseconds, with all zeros once the time has passed. Hours is only the hour part of the
 * TimeSpan, so 26 hours left gives out_hour 2. The static and instance methods compute the same
 * thing.
 */
using System;
namespace Academy.Common
{
	public class TimeCalculation
	{
		public void CalculationTime(long in_end_time, out int out_hour, out int out_minutes, out int out_seconds, out int out_milliseconds)
		{
			DateTime dateTime = TimeUtility.UNIX_EPOCH.AddSeconds((double)in_end_time);
			TimeSpan timeSpan = dateTime.Subtract(DateTime.UtcNow);
			if (timeSpan.TotalSeconds < 0)
			{
				out_hour = 0;
				out_minutes = 0;
				out_seconds = 0;
				out_milliseconds = 0;
				return;
			}
			out_hour = timeSpan.Hours;
			out_minutes = timeSpan.Minutes;
			out_seconds = timeSpan.Seconds;
			out_milliseconds = timeSpan.Milliseconds;
		}
		public static void CalculationTimes(long in_end_time, out int out_hour, out int out_minutes, out int out_seconds, out int out_milliseconds)
		{
			DateTime dateTime = TimeUtility.UNIX_EPOCH.AddSeconds((double)in_end_time);
			TimeSpan timeSpan = dateTime.Subtract(DateTime.UtcNow);
			if (timeSpan.TotalSeconds < 0)
			{
				out_hour = 0;
				out_minutes = 0;
				out_seconds = 0;
				out_milliseconds = 0;
				return;
			}
			out_hour = timeSpan.Hours;
			out_minutes = timeSpan.Minutes;
			out_seconds = timeSpan.Seconds;
			out_milliseconds = timeSpan.Milliseconds;
		}
	}
}
