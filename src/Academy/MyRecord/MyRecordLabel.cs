/*
 * Formats one number into a label and attaches it under a parent at an x offset. Percentages are
 * rounded down to two decimals and shown as "0.00" style, with zero shown as "-". Other values get
 * thousand separators, so 12345 becomes "12,345".
 */
using UnityEngine;

namespace Academy.MyRecord
{
	//成績ラベルクラス
	public class MyRecordLabel : MonoBehaviour
	{
		//配列
		[SerializeField]
		UILabel number_label;										//成績のラベル
		
		//初期化
		public void Setup(GameObject parent_obj, double num, int size, float num_x, bool is_percent)
		{
			//ラベルをセットアップ
			if(is_percent)
			{
				// 正答率なら、文字列変換
				double hitrate = Utility.ToRoundDown(num, 2); 												//2桁目までだけ残す。
				if( hitrate == 0)
				{
					number_label.text = "-";
				}
				else
				{
					number_label.text = hitrate.ToString("0.00");											//X%をX.XXにする。
				}
			}
			else
			{
				// 正答率以外は、そのままのテキスト
				number_label.text = num.ToString("#,0");
			}
			number_label.fontSize = size;																//サイズを代入。
			number_label.depth = 3;																		//深度を3に設定。
			this.transform.parent = parent_obj.transform;												//親の設定。
			this.transform.localScale = Vector3.one;													//大きさを1に設定。
			transform.localPosition = new Vector3(num_x,0,0);											//場所を調整。
		}
		
	}
}
