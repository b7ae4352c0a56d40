using UnityEngine;
using System.Collections.Generic;
using System;

namespace API
{
	/// <summary>
	/// Asks for the recommended selection decks; the request has no fields of its own.
	/// </summary>
	public class DeckGetSelectionAPI : APIBase<DeckGetSelectionPostData, DeckSelectionData>
	{
		//パス
		public const string RequestPoint = "/deck/getselection";

		//コンストラクタ
		public DeckGetSelectionAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			// The path starts with a slash, like the other slash paths in this set.
			this.SetAPIPath(RequestPoint) ;
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;

		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			// Only the base fields are encrypted.
			AES();
			
			return this.form.data;
		}
		
		// エラー時の処理
		protected override void OnError(ErrorData in_error_data)
		{
			base.OnError(in_error_data);
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{
			// The reply is used as parsed.
			base.OnComplete(in_response);
		}

	}
	
	/// <summary>
	/// 送信データ用クラス
	/// </summary>
	public class DeckGetSelectionPostData : BaseAPIRequest
	{
	}
	
	
	// レスポンスデータ用クラス
	[System.Serializable]
	public class DeckSelectionData : BaseAPIResponse
	{
		/// <summary>
		///４枚の推奨アルカナ	
		/// </summary>
		public List<SelectionDeck> deck;

		/// <summary>
		///自分の強さに合わせてアルカナを選んでくれる	
		/// </summary>
		public List<API.BattleArcana> self;
		
		/// <summary>
		/// 好感度アルカナ
		/// </summary>
		public bool favour;
	}

	/// <summary>
	/// A recommended deck entry; is_open defaults to 1 when the reply leaves it out.
	/// </summary>
	public class SelectionDeck
	{
		/// <summary>
		///デッキ番号	
		/// </summary>
		public System.Int32 deck_no ;
		
		/// <summary>
		///解放済み？	
		/// </summary>
		public System.Int32 is_open = 1;
		
		/// <summary>
		///アルカナリスト	
		/// </summary>
		public List<API.BattleArcana> arcanas = new List<API.BattleArcana>();
	}

}
