using UnityEngine;

namespace API
{
	/// <summary>
	/// 護符を合成する
	/// </summary>
	public class SynthesisGarmentAPI : APIBase<SynthesisGarmentAPI.Post, SynthesisGarmentAPI.Response>
	{
		public const string RequestPoint = "amulet/synthesisGarment";

		public SynthesisGarmentAPI(MonoBehaviour in_mono) : base(in_mono)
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

			if (data.code != 0)		return;
			// One amulet of each slot (category) at the posted rarity is spent, the full set
			// SynthesisGarments requires before it sends the request.
			for (int i = 1; i <= Academy.Arcana.ArcanaGarmentManager.GARMENT_EQUIP_MAX; i++)
			{
				Academy.Arcana.ArcanaGarment amulet = Academy.GameSystem.arcana_garment.getCategory(i, 2).Find(p => p.rarity == post_data.rank);
				Academy.GameSystem.user.item_data.SetArcanaItemQuantity(amulet.id, Academy.GameSystem.user.item_data.GetArcanaItemQuantity(amulet.id) - 1);
			}
			// The reply holds the new garment's held count.
			Academy.GameSystem.user.item_data.SetArcanaItemQuantity(data.garmentData.id, data.garmentData.quantity);
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 送信データ用クラス
		public class Post : BaseAPIRequest
		{
			public int rank;
		}

		// 受信データ用クラス
		public class Response : BaseAPIResponse
		{
			public int bigSuccess;
			public int gold;
			public UserGarmentData garmentData;
		}
	}
}
