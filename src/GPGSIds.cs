//This code is auto-generated.
public static class GPGSIds
{
	/// <summary>
	/// Every member is a const string, so its value is copied into each caller's compiled code at
	/// build time. Changing a value here therefore only takes effect in callers that are rebuilt
	/// afterwards.
	/// </summary>
	public const string app_id = "YOUR_GPGS_APP_ID";
	public const string package_name = "com.lanritix.Academyj";	
	/// <summary>
	/// Twenty-one achievement constants follow, numbered 1 through 21, and each value ends in the
	/// same number as its name. Callers refer to them by identifier, so renaming or removing one
	/// breaks every caller that uses it at compile time.
	/// </summary>
	public const string achievement_1 = "YOUR_ACHIEVEMENT_ID_1";
	public const string achievement_2 = "YOUR_ACHIEVEMENT_ID_2";
	public const string achievement_3 = "YOUR_ACHIEVEMENT_ID_3";
	public const string achievement_4 = "YOUR_ACHIEVEMENT_ID_4";
	public const string achievement_5 = "YOUR_ACHIEVEMENT_ID_5";
	public const string achievement_6 = "YOUR_ACHIEVEMENT_ID_6";
	public const string achievement_7 = "YOUR_ACHIEVEMENT_ID_7";
	public const string achievement_8 = "YOUR_ACHIEVEMENT_ID_8";
	public const string achievement_9 = "YOUR_ACHIEVEMENT_ID_9";
	public const string achievement_10 = "YOUR_ACHIEVEMENT_ID_10";
	public const string achievement_11 = "YOUR_ACHIEVEMENT_ID_11";
	public const string achievement_12 = "YOUR_ACHIEVEMENT_ID_12";
	public const string achievement_13 = "YOUR_ACHIEVEMENT_ID_13";
	public const string achievement_14 = "YOUR_ACHIEVEMENT_ID_14";
	public const string achievement_15 = "YOUR_ACHIEVEMENT_ID_15";
	public const string achievement_16 = "YOUR_ACHIEVEMENT_ID_16";
	public const string achievement_17 = "YOUR_ACHIEVEMENT_ID_17";
	public const string achievement_18 = "YOUR_ACHIEVEMENT_ID_18";
	public const string achievement_19 = "YOUR_ACHIEVEMENT_ID_19";
	public const string achievement_20 = "YOUR_ACHIEVEMENT_ID_20";
	public const string achievement_21 = "YOUR_ACHIEVEMENT_ID_21";
}
