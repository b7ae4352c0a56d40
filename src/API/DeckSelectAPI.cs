using UnityEngine;
using System.Collections.Generic;
using System;
using Academy;

namespace API
{
	/// <summary>
	/// Fetches deck candidates for a battle; the payload is built by hand.
	/// </summary>
	public class DeckSelectAPI : APIBase<DeckSelectPostData, DeckSelectData>
	{
		//パス
		public const string RequestPoint = "deck/selection";

		//コンストラクタ
		public DeckSelectAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.SetAPIPath(RequestPoint) ;
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;

		}

		// データ作成
		protected override byte[] GetRequestData()
		{
			AES(
				delegate ( LitJson.JsonData p ) {
					LitJson.JsonData dat = new LitJson.JsonData();
					//バトルタイプ
					dat.SetJsonType(LitJson.JsonType.Object);
					// A negative type is left out.
					if(this.post_data.type >= 0)
						dat["type"] = this.post_data.type;
					
					// A story_id of -1 (the default) is left out.
					if(this.post_data.story_id >= 0)
						dat["story_id"] = this.post_data.story_id;
					
					// battleId is sent only for battle type 3 and above, and only when it is
					// positive.
					if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type >= 3 )
					{
						if(this.post_data.battleId > 0)
							dat["battleId"] = this.post_data.battleId;
					}

					// Sets the type of the existing entry, then replaces it with dat.
					p["data"].SetJsonType(LitJson.JsonType.Object);
					p["data"] = dat;
				}
			);
			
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
			base.OnComplete(in_response);
		}

	}

	
	/// <summary>
	/// 送信データ用クラス
	/// </summary>
	public class DeckSelectPostData : BaseAPIRequest
	{
		/// <summary>
		/// バトルタイプ
		/// </summary>
		public int type;

		/// <summary>
		/// 探索ステージID
		/// </summary>
		public int battleId;
		
		/// <summary>
		/// ストーリーID
		/// </summary>
		public int story_id = -1;
		
	}
	
	
	// レスポンスデータ用クラス
	[System.Serializable]
	public class DeckSelectData : BaseAPIResponse
	{
		/// <summary>
		/// デッキ構成
		/// </summary>
		public Deck deck;

		/// <summary>
		/// チャレンジャー数
		/// </summary>
		public uint restBeginnerCnt;

		/// <summary>
		/// 好感度アルカナ
		/// </summary>
		public bool favour;

		/// <summary>
		/// アルバイトの評価
		/// </summary>
		public int evalPoint;

		/// <summary>
		/// 週ID
		/// </summary>
		public int weekId;
	}

	/// <summary>
	/// Candidate lists for the deck screen; any of them may be null.
	/// </summary>
	public class Deck	{
		/// <summary>
		///前回のバトルで使ったアルカナ	
		/// </summary>
		public List<API.BattleArcana> best;

		/// <summary>
		///助っ人アルカナ	
		/// </summary>
		public List<API.BattleArcana> help;

		/// <summary>
		///おすすめアルカナ	
		/// </summary>
		public List<API.BattleArcana> recommend;

		/// <summary>
		///自分の強さに合わせてアルカナを選んでくれる	
		/// </summary>
		public List<API.BattleArcana> self;

		/// <summary>
		///４枚の推奨アルカナ	
		/// </summary>
		public List<SelectionDeck> selection;

		/// <summary>
		/// 好感度アルカナ
		/// </summary>		
		public List<API.BattleArcana> userselect;
	}
}
