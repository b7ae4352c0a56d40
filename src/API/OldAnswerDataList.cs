namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 結果の出た予想対象の情報
	/// </summary>
	[Serializable] public class OldAnswerDataList : BaseAnswerDataList
	{
		public List<OldAnswerId> answerId;	// the answers the user chose
		public int confidenceFlag;
		public string questionEndDate;
		public string openAnswerDate;
		public List<OldAnswerList> answerList;
	}
}
