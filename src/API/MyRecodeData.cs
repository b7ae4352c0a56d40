/*
 * Reply carrying one integer id on top of the base response.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// 自分の戦績
	/// </summary>
	[Serializable] public class MyRecodeData : BaseAPIResponse
	{
		public int id;
	}
}
