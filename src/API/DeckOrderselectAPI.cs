using UnityEngine;
using System.Collections.Generic;
using System;

namespace API
{
	/// <summary>
	/// アルカナ面談（初期デッキ３回目以降）
	/// </summary>
	public class DeckOrderselectionAPI : APIBase<DeckOrderselectPostData, DeckOrderselectData>
	{
		//パス
		public const string RequestPoint = "/deck/orderselection";

		//コンストラクタ
		public DeckOrderselectionAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			// Interview request; number picks the choice.
			this.SetAPIPath(RequestPoint) ;
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;

		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			// Encrypts number into this.form.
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
			// No local changes.
			base.OnComplete(in_response);
		}

	}

	
	/// <summary>
	/// 送信データ用クラス
	/// </summary>
	public class DeckOrderselectPostData : BaseAPIRequest
	{
		
		/// <summary>
		/// 選択番号（０～７）
		/// </summary>
		public int number;

	}
	
	
	// レスポンスデータ用クラス
	[System.Serializable]
	public class DeckOrderselectData : BaseAPIResponse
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
		public bool favor;
	}
}
