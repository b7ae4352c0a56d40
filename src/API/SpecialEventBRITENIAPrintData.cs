/*
 * One task of the event, with its title, detail text and a clear flag.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// ブリテニアイベントの課題
	/// </summary>
	[Serializable] public class SpecialEventBRITENIAPrintData
	{
		public int id;
		public string title;
		public string detail;
		public int clearFlag;
	}
}
