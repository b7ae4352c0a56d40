using UnityEngine;

namespace API
{
	/// <summary>
	/// 接続先サーバーを取得する
	/// </summary>
	public class GetConnectServerAPI : APIBase<GetConnectServerAPI.PostParam, ConnectServer>
	{
		public const string RequestPoint = "common/connectServer";

		public GetConnectServerAPI(MonoBehaviour in_mono) : base(in_mono)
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
			if (this.maintenance_check)
			{
				// The reply is read first so that its own code survives the maintenance override
				// in the base class.
				ErrorCheck(in_response);
				int code = (this.data != null) ? this.data.code : 0;
				base.OnComplete(in_response);
				if (this.data != null)
				{
					this.data.code = code;
				}
				return;
			}

			base.OnComplete(in_response);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		/// <summary>
		/// true のときはメンテナンス中でも返ってきたコードをそのまま使う
		/// </summary>
		public bool maintenance_check
		{
			get;
			set;
		}

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
		}
	}
}
