using UnityEngine;

namespace Academy {
	namespace ArcanaBattle{
	// ------------------------------------------------------------------
		/// <summary>
		/// アルカナのアニメーションデータクラスです
		/// </summary>
		[System.Serializable]
	    public class ArcanaAnimation
	    {
			// 基準位置
		   public AnimationCurve entry_pos;		// 出現
		   /// <summary>
		   /// Each curve pair (position and scale) drives one phase: entry, wait, pre-attack move,
		   /// attack and avoid.
		   /// </summary>
		   public AnimationCurve wait_pos;		// 待機
		   public AnimationCurve move_attack_pos; 	// 攻撃前移動
		   public AnimationCurve attack_pos;       // 攻撃
		   public AnimationCurve avoid_pos;		// 回避
           // 基準拡大率
		   public AnimationCurve entry_scale;		// 出現
           public AnimationCurve wait_scale;		// 待機
		   public AnimationCurve move_attack_scale; 	// 攻撃前移動
		   public AnimationCurve attack_scale;       // 攻撃
		   public AnimationCurve avoid_scale;		// 回避
           // バトル向け
           public AnimationCurve move_status_bar;   // ステータスバー移動
	    }
	}
}
