// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB and its result types): never logged in, initialises at once, and every share ends at once as cancelled.
using System;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum ShareDialogMode
	{
		DEFAULT,
		NATIVE,
		WEB,
		FEED,
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public static class FB
	{
		static bool is_initialized_ = false;

		public static bool IsInitialized
		{
			get { return is_initialized_; }
		}

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete = null)
		{
			is_initialized_ = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			if (callback != null)
			{
				callback(new ShareResult());
			}
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			if (callback != null)
			{
				callback(new ShareResult());
			}
		}

		public static class Mobile
		{
			public static ShareDialogMode ShareDialogMode { get; set; }
		}

		/// <summary>
		/// A share that showed no dialog: cancelled, with no error.
		/// </summary>
		class ShareResult : IShareResult
		{
			public string Error { get { return null; } }
			public bool Cancelled { get { return true; } }
		}
	}
}
