using UnityEngine;

namespace API
{
	/// <summary>
	/// 本棚の話の一覧を取得する
	/// </summary>
	public class StoryInfoAPI : APIBase<BaseAPIRequest, StoryList>
	{
		public const string RequestPoint = "story/info";

		public StoryInfoAPI(MonoBehaviour in_mono) : base(in_mono)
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

			// The book shelf and the story read the chapters from the user data.
			if (data.code == 0 && data.chapters != null)
			{
				Academy.GameSystem.user.story_data.chapters_info_ = data.chapters;
			}
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}
	}
}
