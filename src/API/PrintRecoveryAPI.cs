/*
 * Posts a recovery by print to print/recovery with an event flag. On a zero code, it passes the
 * reply's two amethyst counts to ShopBuyAPI.SetBalance.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// プリントで回復する
	/// </summary>
	public class PrintRecoveryAPI : APIBase<PrintRecoveryAPI.PostParam, PrintRecovery>
	{
		public const string RequestPoint = "print/recovery";

		public PrintRecoveryAPI(MonoBehaviour in_mono) : base(in_mono)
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

			// The reply carries no gold.
			if (data.code != 0)		return;
			// Gold goes in as -1, which SetBalance skips, so the held money stays. Amethyst
			// becomes paid plus free: for example, 30 and 5 give 35.
			ShopBuyAPI.SetBalance(data.amethyst, data.freeAmethyst, -1);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 送信データ用クラス
		public class PostParam : BaseAPIRequest
		{
			public int eventFlag;
		}
	}
}
