/*
 * Starts reading a story through "story/readStart"; Post gives the chapter, story and useType. The
 * reply nests a ReadStartResponse with a useType, an item id, the quantity after the start and the
 * enemy arcana ids of each battle. Nothing is stored on completion.
 */
using System.Collections.Generic;
using UnityEngine;

namespace API
{
	/// <summary>
	/// 話を読み始める
	/// </summary>
	public class StoryReadStartAPI : APIBase<StoryReadStartAPI.Post, StoryReadStartAPI.Response>
	{
		public const string RequestPoint = "story/readStart";

		public StoryReadStartAPI(MonoBehaviour in_mono) : base(in_mono)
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
		public class Post : BaseAPIRequest
		{
			public int chapter;
			public int story;
			public int useType;
		}

		// 受信データ用クラス
		public class Response : BaseAPIResponse
		{
			public ReadStartResponse readStartResponse;
		}

		/// <summary>
		/// Reached through Response.readStartResponse rather than sitting on Response itself, so
		/// readers go one level down.
		/// </summary>
		public class ReadStartResponse
		{
			public int useType;
			public int itemId;
			public int quantityAfter;
			public List<List<int>> BatlleArcanas;	// enemy arcana ids of each battle in the story

		}
	}
}
