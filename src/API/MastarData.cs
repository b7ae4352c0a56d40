/*
 * Reply holding a list of resource codes on top of the base response.
 */
namespace API {
	using System.Collections.Generic;
	using System;

	/// <summary>
	/// マスターデータ
	/// </summary>
	[Serializable] public class MastarData : BaseAPIResponse
	{
		public List<Academy.ResourceManager.ResourceCode> resource;
	}
}
