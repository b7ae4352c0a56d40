using UnityEngine;

namespace API
{
	/// <summary>
	/// BRIDGEのトークンを取得する
	/// </summary>
	public class GetBRIDGETokenAPI : APIBase<BaseAPIRequest, BridgeData>
	{
		public const string RequestPoint = "bridge/getToken";

		public GetBRIDGETokenAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint);
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;
		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES();

			return this.form.data;
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			base.OnComplete(in_response);

			// Every later request carries the session the gateway handed out.
			if (data.code == 0)
			{
				Academy.GameConfig.SessionID = data.sessionId;
			}
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
