/*
 * Stores the app version in an encrypted JSON file under the save-data path and compares it with
 * the build version. CheckVersion returns false when no value can be read, because Load logs any
 * exception and returns null. Save overwrites the stored value, so a comparison must run before
 * it.
 */
using UnityEngine;
using Academy.Common;

namespace Academy
{
	public static class GameVersion
	{
		private static string kFileName = "app_version";

		private class Data
		{
			public string app_version;
		}

		public static string GetPath()
		{
			return string.Format("{0}/{1}", CRI.BindModule.saveDataTargetPath, kFileName);
		}

		public static bool CheckVersion()
		{
			string last_version = Load();

			if(string.IsNullOrEmpty(last_version))
			{
				return false;
			}

			return (last_version == GetVersion());
		}

		public static string Load()
		{
			Data data = null;
			try{
				data = FileUtility.DecryptLoadJsonData<Data>(GetPath());
			}
			catch(System.Exception e)
			{
				Debug.LogException(e);
			}

			if(null != data)
			{
				return data.app_version;
			}

			return null;
		}

		public static void Save()
		{
			Data save_data = new Data();
			save_data.app_version = GetVersion();

			FileUtility.EncryptSaveJsonData(GetPath(), save_data);
		}


		private static string GetVersion()
		{
			bool is_print_number = false;
			return BuildSetting.GetVersion(is_print_number);
		}
	}
}
