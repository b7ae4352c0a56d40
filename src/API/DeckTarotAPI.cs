/*
 * Requests the tarot deck from deck/tarot, sending a JSON data object built by a callback passed
 * to AES(). type and story_id are added only when 0 or more, so their -1 defaults leave those keys
 * out. battleId comes from the shared battle environment rather than from DeckTarotPost.battleId.
 * The reply lists BattleArcana under deck.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Academy;

namespace API
{
	public class DeckTarotAPI : APIBase<DeckTarotPost, DeckTarotRecv>
	{
		//パス
		public const string RequestPoint = "deck/tarot";

		public DeckTarotAPI( MonoBehaviour in_mono ) : base( in_mono )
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
				if(this.post_data.type >= 0)
					dat["type"] = this.post_data.type;
				
				if(this.post_data.story_id >= 0)
					dat["story_id"] = this.post_data.story_id;
				
				// For example, battle type 3 with battle_id 12 adds battleId 12, while battle type
				// 2 sends no battleId.
				if(AppGameData.temporary.arcana_battle_container.battle_environment.battle_type >= 3)
					dat["battleId"] = AppGameData.temporary.arcana_battle_container.battle_environment.battle_id;
				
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
	public class DeckTarotPost : BaseAPIRequest
	{
		/// <summary>
		/// バトルタイプ
		/// </summary>
		public int type = -1;
		
		/// <summary>
		/// 探索ステージID
		/// </summary>
		public int battleId = -1;
		
		/// <summary>
		/// ストーリーID
		/// </summary>
		public int story_id = -1;
	}
	
	
	// レスポンスデータ用クラス
	[System.Serializable]
	public class DeckTarotRecv : BaseAPIResponse
	{
		/// <summary>
		/// タロットステータス
		/// </summary>
		public List<API.BattleArcana> deck;

	}
}
