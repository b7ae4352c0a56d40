// Stand-in for Unity's Debug, Application, PlayerPrefs and Screen: console logging, paths under ACADEMY_HOME, prefs kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message); }
		/// <summary>
		/// The context object is ignored; in the Unity editor, clicking the logged message selects
		/// that object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		/// <summary>The folder everything the game keeps lives under: $ACADEMY_HOME, or a folder under the temp dir.</summary>
		internal static string Home
		{
			get
			{
				string home = Environment.GetEnvironmentVariable("ACADEMY_HOME");
				if (string.IsNullOrEmpty(home)) home = Path.Combine(Path.GetTempPath(), "academy");
				return Path.GetFullPath(home);
			}
		}

		static string Folder(string name)
		{
			string path = Path.Combine(Home, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

		/// <summary>The bundle version of the player settings; Unity's default.</summary>
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// This is always true; Unity gives false in the editor outside Play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }

		/// <summary>The device is on a local network: the game's server is reached over this machine's own network, loopback included.</summary>
		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		/// <summary>
		/// This does nothing; Unity opens the URL with the system's default handler, such as a
		/// browser.
		/// </summary>
		public static void OpenURL(string url) { }

		/// <summary>Sends OnApplicationQuit to the live behaviours, then ends the process as a player would.</summary>
		public static void Quit()
		{
			foreach (GameObject go in Engine.LiveGameObjects())
				go.SendMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
			Environment.Exit(0);
		}

		public static string loadedLevelName { get { return SceneLoader.current_; } }

		public static AsyncOperation LoadLevelAsync(string name) { return SceneLoader.LoadAsync(name); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> prefs_;
		static string loadedFrom_;

		static string FilePath { get { return Path.Combine(Application.Home, "PlayerPrefs.json"); } }

		static Dictionary<string, string[]> Prefs
		{
			get
			{
				string path = FilePath;
				if (prefs_ == null || loadedFrom_ != path)
				{
					prefs_ = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path))
						: new Dictionary<string, string[]>();
					loadedFrom_ = path;
				}
				return prefs_;
			}
		}

		static void Set(string key, string kind, string value)
		{
			// Each set writes the whole file at once; Unity keeps changes in memory until Save is
			// called or the application quits.
			Prefs[key] = new string[] { kind, value };
			Save();
		}

		static string Get(string key, string kind)
		{
			string[] entry;
			return Prefs.TryGetValue(key, out entry) && entry[0] == kind ? entry[1] : null;
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "int");
			return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get(key, "float");
			return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }

		public static void DeleteKey(string key)
		{
			if (Prefs.Remove(key)) Save();
		}

		public static void Save()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(Prefs));
		}
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed; Unity reports the current resolution of the screen or window.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
