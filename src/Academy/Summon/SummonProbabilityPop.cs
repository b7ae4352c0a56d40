/*
 * Opens a popup that lists summon rates, one pooled row per entry, and closes it again.
 * ProbabilityPopActive routes the OK button and the Android back key to Close, pushes a button
 * layer, darkens the screen behind the panel and spawns rows from the pool that Awake registers.
 * Close returns every spawned row to the pool, lifts the backdrop and pops the button layer.
 * Between an open and the next one, list_trans_ keeps the rows that Close must despawn.
 */
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.UI;
using UnityEngine;
/**
    @brief ガチャ時のアルカナ出現率表示
*/
namespace Academy.Summon
{
public class SummonProbabilityPop : MonoBehaviour
{

	[SerializeField] ButtonTemplate			ok_button_			= null;	/// 決定ボタン

	[SerializeField] UIPanel				panel_				= null;	/// UIパネル

	[SerializeField] Transform				list_base_trans_	= null;	/// リスト項目の親Transform
	[SerializeField] Transform				create_list_		= null;	/// リスト項目
	[SerializeField] UIGrid					grid_				= null;	/// グリッド（リパスチェック用）

	[SerializeField] AndroidBackKey								android_back_key_	= null;

	private List<Transform>					list_trans_			= new List<Transform>();
	
	[System.Serializable]
	/// 確率データクラス
	public class SummonProbabilityData
	{
		public float					probability_		= 0.0f; /// 確率の値
		public int						rank_				= 0;	/// ランク
		public int						appearanceId_		= 0;	/// 出現アルカナId
		public string					rate_display_		= string.Empty;	/// 出現確率表示
	}


	/// 各ランクの確率データ受け取り
	public void ProbabilityPopActive(List<SummonProbabilityData> prob_data)
	{
		android_back_key_.SetSendMessageObject(ok_button_.gameObject, "OnClick");
		GameSystem.button_controller.NextLayer();
		
		this.gameObject.SetActive(true);
		// The black backdrop is drawn one depth below the panel, so it covers the scene behind the
		// popup but not the popup itself.
		GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack,
		                                  0,  
		                                  panel_.depth - 1, 		//UI描画順
		                                  0.7f,
		                                  0);

		ok_button_.SetDelegate(this.Close);

		// Only references are dropped here, because Close has already returned the previous rows
		// to the pool.
		list_trans_.Clear();	// リストに格納されてる物は消去
		
		// 外部のデータからUIリスト表示
		for (int roop = prob_data.Count - 1; roop >= 0 ; roop--) {
			Transform list_trans = GameSystem.scene_controller.PoolObjectCreate(create_list_);
			
	        list_trans.parent = list_base_trans_;
	        list_trans.localScale = Vector3.one;
			list_trans_.Add(list_trans);	// 消去に備え格納
			
			SummonProbabilityList list = list_trans.GetComponent<SummonProbabilityList>();
			// rank_ is passed minus one, so a rank of 1 reaches the sprite lookup as 0.
			list.RankProbabilityData(prob_data[roop].rank_ - 1, prob_data[roop].appearanceId_, prob_data[roop].rate_display_);
				
				
		}

        // The layout runs once, after every row is parented and scaled.
        grid_.Reposition();

		ok_button_.ResetLayer();
	}

	void Close(int flag)
	{
		// Clearing the target stops the back key from still sending OnClick to the hidden OK
		// button.
		android_back_key_.SetSendMessageObject(null, "OnClick");

		for (int roop = 0; roop < list_trans_.Count; roop++) {
			GameSystem.scene_controller.PoolDespown(list_trans_[roop]);
		}
		this.gameObject.SetActive(false);
		GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);			
		GameSystem.button_controller.BackLayer();
	}
	
	/// <summary>
	/// The pool for create_list_ is registered here, which is what lets PoolObjectCreate in
	/// ProbabilityPopActive spawn rows.
	/// </summary>
	void Awake()
	{
		// プールのリソース作成
		var resource = new PathologicalGames.PrefabPool( create_list_ );
		GameSystem.scene_controller.PrefabPoolCreate(resource);
	}

	void OnDestroy()
	{
		// The delegate is removed so the button no longer holds Close after this object is gone.
		ok_button_.DelegateClear();
		ok_button_	= null;
		panel_		= null;
		list_base_trans_ = null;
		create_list_ = null;
		grid_ = null;
		android_back_key_ = null;
		list_trans_.Clear();
		list_trans_ = null;
	}

}
}
