/*
 * Reward for finishing a chapter, with its type, name, quantity and three bool flags.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 読了報酬
	/// </summary>
	[Serializable] public class ReadEndReward
	{
		public int chapter;
		public int rewardType;
		public string rewardName;
		public int rewardQuantity;
		public bool recompleted;
		public bool always_readend_reward;
		public bool to_be_continued_;
	}
}
