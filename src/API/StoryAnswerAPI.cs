/*
 * Sends the answer to a question inside a story to "story/answer". PostData names the chapter,
 * story and question by unsigned ids, together with the answer text. The reply adds one int,
 * response, to the base fields, and neither callback does more than APIBase.
 */
using UnityEngine;

namespace API
{
	/// <summary>
	/// 話の中の問いに答える
	/// </summary>
	public class StoryAnswerAPI : APIBase<StoryAnswerAPI.PostData, StoryAnswerAPI.Response>
	{
		public const string RequestPoint = "story/answer";

		public StoryAnswerAPI(MonoBehaviour in_mono) : base(in_mono)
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
		}

		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 送信データ用クラス
		public class PostData : BaseAPIRequest
		{
			public uint chapter;
			public uint story;
			public uint question;
			public string answer;
			public int csLogType;
			public int param;
		}

		// 受信データ用クラス
		public class Response : BaseAPIResponse
		{
			public int response;
		}
	}
}
