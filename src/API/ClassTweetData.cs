/*
 * Reply wrapping one list of PredictionTweet entries in tweets.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// クラスのひと言
	/// </summary>
	[Serializable] public class ClassTweetData : BaseAPIResponse
	{
		public List<PredictionTweet> tweets;
	}
}
