/*
 * Sends the chosen weapon arcana to deck/decide and, for battle type 2, gathers the present lists
 * that replies return. GetRequestData hands AES() a callback that writes arcanaId as a JSON array,
 * adds type only when it is 0 or more, always adds myself, and places the object under data.
 * OnComplete reads the shared arcana_battle_container, so the container must be set before the
 * reply arrives. DeckDecisionPost also defines enums whose values callers use for type and myself.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Academy;

namespace API
{
	public class DeckDecisionAPI : APIBase<DeckDecisionPost, DeckDecision>
	{
		//パス
		public const string RequestPoint = "deck/decide";

		public bool ReTryFlg = false;

		//コンストラクタ
		public DeckDecisionAPI(MonoBehaviour in_mono) : base(in_mono)
		{
			this.RetryCnt = 9999;
			this.RequestWaitTime = 2.0f;
			this.SetAPIPath(RequestPoint) ;
			// エラー時のデリゲート
			this.error			= OnError			;
			// 完了時のデリゲート
			this.complete		= OnComplete		;

		}

		public int RetryCnt ;
		public float RequestWaitTime ;

		// データ作成
		protected override byte[] GetRequestData()
		{
			// For example, arcanaId [3, 8], type -1 and myself 0 give {arcanaId:[3,8], myself:0}
			// under data, with no type key.
			AES(
				delegate ( LitJson.JsonData p ) {
					LitJson.JsonData dat = new LitJson.JsonData();
					LitJson.JsonData arcdat = new LitJson.JsonData();
					//武器アルカナID
					dat.SetJsonType(LitJson.JsonType.Object);
					// Typed as an array so that an empty arcanaId list still goes out as an array.
					arcdat.SetJsonType(LitJson.JsonType.Array);

					for (int i = 0; i < post_data.arcanaId.Count; i++)
						arcdat.Add(post_data.arcanaId[i]);
					dat["arcanaId"] = arcdat;
					
					//バトルタイプ
					if(this.post_data.type >= 0)
						dat["type"] = this.post_data.type;
					
					//限界突破中フラグ
					dat["myself"] = post_data.myself;
					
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
		
		//エラー時の処理
		private void PushErrorEnd( int ErrCode )
		{
			data.code = -999;

			CRI.AtomAudioPlayer.StopBGM();
			GameSystem.scene_manager.StartCoroutine(GameSystem.atlas_controller.LoadTexture(Academy.AtlasController.TextureType.DailyPrint));
			GameSystem.scene_manager.StartCoroutine(GameSystem.atlas_controller.LoadTexture(Academy.AtlasController.TextureType.Divination));
			while(true)
			{
				for(float tmr = 6.0f ; tmr > 0 ; tmr -= Time.deltaTime)
				{}
				GameSystem.scene_manager.NextScene( 4, true, true, null);
				break;
			}
		}

		// 通信完了時の処理
		protected override void OnComplete(byte[] in_response)
		{			
			base.OnComplete(in_response);

			if(data != null)
			{
				Academy.GameData.ArcanaBattleContainer container = AppGameData.temporary.arcana_battle_container;
				// Only battle type 2 collects presents. Other types ignore presentList.
				if(container.battle_environment.battle_type == 2)
				{
					// The first reply's list becomes the container's list itself, and later
					// replies append their entries, so replies with 2 and then 3 presents leave 5.
					// A null list from a later reply adds nothing.
					if(container.event_present_list == null)
					{
						container.event_present_list = data.presentList;
					}
					else
					{
						if(data.presentList != null)
						{
							foreach(var info in data.presentList )
							{
								container.event_present_list.Add(info);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// 送信データ用クラス
	/// </summary>
	public class DeckDecisionPost : BaseAPIRequest
	{
		/// <summary>
		/// type の値。サーバーのバトルタイプ（Academy.GameData.BattleType）と同じ
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// Each value is taken from BattleType, so casting between the two enums keeps the same
			/// int.
			/// </summary>
			MajorArcanaBigArcana = (int)Academy.GameData.BattleType.Major,
			MajorArcanaStory = (int)Academy.GameData.BattleType.Story,
			FriendMajorArcana = (int)Academy.GameData.BattleType.FriendMajor,
		}

		/// <summary>
		/// 編成の選び方。おまかせボタンは 0、手で選ぶと 1 を渡している
		/// </summary>
		public enum Select
		{
			Auto = 0,
			Manual = 1,
		}

		/// <summary>
		/// myself の値。ほかの呼び出しは 0 を渡している
		/// </summary>
		public enum Representative
		{
			MySelf = 1,
		}

		/// <summary>
		/// 編成番号
		/// </summary>
		public int deck_no;

		/// <summary>
		/// 武器アルカナ
		/// </summary>
		public List<int> arcanaId = new List<int>();
		
		/// <summary>
		/// バトルタイプ
		/// </summary>
		public int type = -1;

		/// <summary>
		/// ステージID
		/// </summary>
		public int stage_id = -1;

		/// <summary>
		/// ステージ回数
		/// </summary>
		public int stage_cnt = -1;
		
		/// <summary>
		/// 限界突破状態
		/// </summary>
		public int myself = 0;
	}
}
