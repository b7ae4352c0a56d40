/*
 * Writes the user's class and private rankings, points, best rankings and four stat totals into
 * the first-page labels, each wrapped in NGUI color tags. SetRecord reads every value from
 * GameSystem.user at the moment it is called, so later changes need another call; MyRecordManager
 * calls it during Initialize.
 */
using UnityEngine;

namespace Academy.MyRecord
{
	// マイレコードで、キャラクターのステータスなどを載せたシートクラス(1ページ目に表示されるやつ)
	public class MyRecordSheet1 : MonoBehaviour
	{
		[SerializeField]
		UILabel						class_ranking_label_ = null;		//テキスト:クラスランキング
		[SerializeField]
		UILabel						class_point_label_ = null;			//テキスト:クラスポイント
		[SerializeField]
		UILabel						private_ranking_label_ = null;		//テキスト:プライベートランキング
		[SerializeField]
		UILabel						private_point_label_ = null;		//テキスト:プライベートポイント
		[SerializeField]
		UILabel						best_class_ranking_label_ = null;	//テキスト:過去最高クラスランキング
		[SerializeField]
		UILabel						best_private_ranking_label_ = null;	//テキスト:過去最高プライベートランキング
		[SerializeField]
		UILabel						max_mp_label_ = null;				//テキスト:最大MP
		[SerializeField]
		UILabel						speed_label_ = null;				//テキスト:スピード
		[SerializeField]
		UILabel						prophecy_label_ = null;				//テキスト:予言力
		[SerializeField]
		UILabel						divine_protection_label_ = null;	//テキスト:加護予言
		[SerializeField]
		System.Collections.Generic.List<UISprite>   crown_sprite_list_ = new System.Collections.Generic.List<UISprite>(); // 王冠スプライトリスト

		// 成績情報の設定
		public void SetRecord()
		{
			// Rankings of 0 or below show "-". Rankings and points use thousand separators, while
			// the four stat totals use their default ToString.
			class_ranking_label_.text = SetColorParam("[000000]", GameSystem.user.user_info.classRanking <= 0 ? "-" : GameSystem.user.user_info.classRanking.ToString("#,0"));
			class_point_label_.text = SetColorParam("[000000]", GameSystem.user.user_info.classPoint.ToString("#,0"));
			private_ranking_label_.text = SetColorParam("[000000]", GameSystem.user.user_info.privateRanking <= 0 ? "-" : GameSystem.user.user_info.privateRanking.ToString("#,0"));
			private_point_label_.text = SetColorParam("[000000]", GameSystem.user.user_info.privatePoint.ToString("#,0"));
			best_class_ranking_label_.text = SetColorParam("[000000]", GameSystem.user.user_info.classMaxRanking <= 0 ? "-" : GameSystem.user.user_info.classMaxRanking.ToString("#,0"));
			best_private_ranking_label_.text = SetColorParam("[000000]", GameSystem.user.user_info.maxRanking <= 0 ? "-" : GameSystem.user.user_info.maxRanking.ToString("#,0"));
			max_mp_label_.text = SetColorParam("[000000]", GameSystem.user.GetTotalMP().ToString());
			speed_label_.text = SetColorParam("[000000]", GameSystem.user.GetTotalSpeed().ToString());
			prophecy_label_.text = SetColorParam("[000000]", GameSystem.user.GetTotalProphecy().ToString());
			divine_protection_label_.text = SetColorParam("[000000]", GameSystem.user.GetTotalProtection().ToString());
		}

		// 色を決める
		string SetColorParam(string in_color16, string in_param)
		{
			// In NGUI, "[RRGGBB]" sets the label color and "[-]" restores the previous color, so
			// "[000000]" draws the value in black.
			return in_color16 + in_param + "[-]";
		}
	}

}
