/*
 * Builds the personal record table when the screen starts. It sets up an object pool on this
 * GameObject, registers the label template as a prefab pool, writes the two best-record labels
 * straight from the user info, then spawns one label per statistic from that pool. Record_elements
 * takes a snapshot of the user's counters as doubles in a fixed order. Entry i of that snapshot is
 * paired with heading record_head[i], so the two orders must stay aligned.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.MyRecord
{
	public class MyRecordTableManager : Academy.Common.PoolControllerBace
	{
		[SerializeField]
		GameObject label_obj;

		[SerializeField]
		GameObject[] record_head;

		//レコード
		[SerializeField]
		UILabel best_record_max_rank_; //最高記録

		[SerializeField]
		UILabel best_hit_rate_;//的中度

		//記録で獲得した王冠スプライトリスト
		[SerializeField]
		List<UISprite> crown_sprite_list_ = new List< UISprite>();


		/// <summary>
		/// Holds the user's counters as one flat list, so the labels below can pick values by
		/// position instead of by field.
		/// </summary>
		class Record_elements
		{
			/// <summary>
			/// Each value's position comes only from the order of the Add calls in Initialize, and
			/// Start depends on that order.
			/// </summary>
			public List<double> number_list = new List<double>();


			public Record_elements()
			{
			}

			//----------------------------
			//--初期化
			//--入力 : なし
			//--戻値 ：なし
			//----------------------------
			public void Initialize()
			{
				// Appends without clearing first. A second call would add another 14 entries after
				// the first ones, and indices 0 to 13 would still hold the first snapshot.
				Academy.Common.UserParameter.UserInfoData info = GameSystem.user.user_info;

				number_list.Add(info.loginCnt);
				number_list.Add(info.totalPrediction);
				number_list.Add(info.hittimes);
				number_list.Add(info.hitrate);
				number_list.Add(info.successtimes);
				number_list.Add(info.successHitRate);
				number_list.Add(info.totalBattle);
				number_list.Add(info.arcanaCaptureCnt);
				number_list.Add(info.subdualtimes);
				number_list.Add(info.mutantsubdualtimes);
				number_list.Add(info.rareGachaCnt);
				number_list.Add(info.friendsubdualtimes);
				number_list.Add(info.classMaxRanking);
				number_list.Add(info.maxRanking);
			}
		}

		//----------------------------
		//--初期化
		//--入力 : なし
		//--戻値 ：なし
		//----------------------------
		void Start()
		{
			// The pool is set up first, the label prefab is registered with it next, and only
			// after that are labels spawned from it.
			this.PoolCreate("MyRecordTableManager", this.gameObject, false);
			

			PathologicalGames.PrefabPool l_life_group_pool = new PathologicalGames.PrefabPool(label_obj.transform);

			this.PrefabPoolCreate(l_life_group_pool);

			// The last Setup argument is true only for indices 3 and 5, the two rate values. Every
			// other spawned label passes false.
			Record_elements record_element = new Record_elements();

			// A ranking of 0 or below shows "-". Any other ranking gets group separators, so 12345
			// becomes "12,345". The text sits inside an NGUI colour tag that "[-]" closes.
			best_record_max_rank_.text = "[000000]" + (GameSystem.user.user_info.bestRecordRanking <= 0 ? "-" : GameSystem.user.user_info.bestRecordRanking.ToString("#,0")) + "[-]";
			// Always shows two decimals, so 1.5 becomes "1.50".
			best_hit_rate_.text = "[000000]" + GameSystem.user.user_info.bestHitMagnification.ToString("0.00") + "[-]";

			//情報ラベルの内容をセットする
			record_element.Initialize();
			
			// ユーザーのログイン日数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[0],record_element.number_list[0],26,165,false);
			// 予想回数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[1],record_element.number_list[1],26, 165,false );
			// 的中回数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[2],record_element.number_list[2],26, 165,false );
			// 的中率
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[3],record_element.number_list[3],26, 165,true );
			// 信念予想回数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[4], record_element.number_list[4], 26, 165, false);
			// 信念予想的中率
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[5], record_element.number_list[5], 26, 165, true);
			// 今までの予想の総戦闘力
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[6], record_element.number_list[6], 26, 165, false);
			// 神託を獲得した回数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[7], record_element.number_list[7], 26, 165, false);
			// 予想で相手を支配できた回数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[8], record_element.number_list[8], 26, 165, false);
			// 予想で半分以上に勝った回数
			this.PoolObjectCreate( label_obj.transform ).GetComponent<MyRecordLabel>().Setup( record_head[9], record_element.number_list[9], 26, 165, false);
			//レアチケットで演出予想を行った回数
			this.PoolObjectCreate(label_obj.transform).GetComponent<MyRecordLabel>().Setup(record_head[10], record_element.number_list[10], 26, 165, false);
			//友達に勝利した回数
			this.PoolObjectCreate(label_obj.transform).GetComponent<MyRecordLabel>().Setup(record_head[11], record_element.number_list[11], 26, 165, false);
		}
	}
}
