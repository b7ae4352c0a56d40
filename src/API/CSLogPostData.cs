/*
 * Request body carrying a log type and a nullable param.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// 送信データ用クラス
	/// </summary>
	public class CSLogPostData : BaseAPIRequest
	{
		public int csLogType;
		public int? param;
	}
}
