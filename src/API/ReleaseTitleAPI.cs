using UnityEngine;

namespace API
{
	/// <summary>
	/// 獲得した称号を確認済みにする
	/// </summary>
	public class ReleaseTitleAPI : APIBase<BaseAPIRequest, ReleaseTitleData>
	{
		public const string RequestPoint = "user/releaseTitle";

		public ReleaseTitleAPI(MonoBehaviour in_mono) : base(in_mono)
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

			// The released degrees wait here until a screen shows their popups.
			if (data.releaseTitle != null)
			{
				Academy.AppGameData.temporary.release_degree_list.AddRange(data.releaseTitle);
			}
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
