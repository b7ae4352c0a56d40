using UnityEngine;

namespace API
{
	/// <summary>
	/// レア召喚
	/// </summary>
	public class GachaRareAPI : APIBase<GachaPostData, RareGachaData>
	{
		public const string RequestPoint = "gacha/rare";

		public GachaRareAPI(MonoBehaviour in_mono) : base(in_mono)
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

			// The header and the next draw's check read one count, paid plus free, as after a purchase.
			if (data.code != 0)		return;
			Academy.GameSystem.user.item_data.amethyst = data.amethyst + data.freeAmethyst;
			Academy.GameSystem.header.SetData(false);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
