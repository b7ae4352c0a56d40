/*
 * Reply whose CsLogResponse flag CSLogAPI only writes to the debug log.
 */
using UnityEngine;

namespace API
{
	// レスポンスデータ用クラス
	public class CSLogResponseData : BaseAPIResponse
	{
		public bool CsLogResponse;
	}
}
