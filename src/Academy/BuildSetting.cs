using UnityEngine;

namespace Academy
{
	/// <summary>
	/// The application's version as saves, resumes and the server compare it.
	/// </summary>
	public static class BuildSetting
	{
		/// <summary>
		/// The bare version (for example "1.4.0"), or, for display, with a "Ver." prefix.
		/// </summary>
		public static string GetVersion(bool is_print_number)
		{
			string version = Application.version;
			return is_print_number ? "Ver." + version : version;
		}
	}
}
