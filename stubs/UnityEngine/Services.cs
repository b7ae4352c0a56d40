// Stand-in for Unity's smaller services: UnityEngine.Events delegates, Social (UnityEngine.SocialPlatforms), Profiler, GUILayout and GUIUtility's clipboard. Nothing is shown.
using System;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ShowAchievementsUI();
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	/// <summary>The active social platform; until a plugin sets Active, a local one whose user never signs in.</summary>
	public static class Social
	{
		sealed class LocalUser : ILocalUser
		{
			public string userName { get { return ""; } }
			public string id { get { return ""; } }
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		}

		sealed class LocalPlatform : ISocialPlatform
		{
			readonly LocalUser user_ = new LocalUser();

			public ILocalUser localUser { get { return user_; } }
			public void ShowAchievementsUI() { }
		}

		public static ISocialPlatform Active { get; set; } = new LocalPlatform();

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}

	/// <summary>Memory figures come from the .NET runtime.</summary>
	public static class Profiler
	{
		public static uint GetMonoUsedSize() { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
		public static uint GetMonoHeapSize() { return (uint)Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes, uint.MaxValue); }
		public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
		public static uint GetTotalReservedMemory() { return (uint)Math.Min(GC.GetGCMemoryInfo().TotalCommittedBytes, uint.MaxValue); }
	}

	public static class GUIUtility
	{
		/// <summary>The system clipboard; the stand-in keeps the text in memory.</summary>
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}

	public sealed class GUILayoutOption
	{
	}

	/// <summary>Immediate-mode GUI draws nothing; no button is ever clicked.</summary>
	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}
