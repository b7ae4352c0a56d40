/*
 * Battle variant of the arcana button. It lets battle code move the inherited status panel and its
 * effect sets to a given sorting order, and it empties the effect list when the icon is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy{
	namespace ArcanaBattle{
		/// <summary>
		/// バトルで使用するアルカナアイコン
		/// </summary>
		public class BattleArcanaIcon : Academy.Arcana.ArcanaButton {

			[SerializeField]
			private List<Academy.Common.EffectDepthSet>	effect_depth_set_list_ = new List<Academy.Common.EffectDepthSet>();

			/// <summary>
			/// 状態異常のソーティング順序の設定
			/// </summary>
			public void SetStatusSortingOrder( int in_sorting_order ){
				status_ui_panel_.sortingOrder = in_sorting_order;
			}

			/// <summary>
			/// 状態異常のソーティング順序の設定
			/// </summary>
			public void SetStatusEffectSortingOrder( int in_sorting_order ){
				// Each listed effect set receives the same sorting order and the fixed queue
				// before its Reset call.
				foreach( Academy.Common.EffectDepthSet effect_depth_set in effect_depth_set_list_ ){
					effect_depth_set.ReSetSortingOrder( in_sorting_order );
					effect_depth_set.ReSetQueue( 3001 );	// icon queue: the 3001 the summon icon effects use
					effect_depth_set.Reset();
				}
			}

			// 破棄時
			public override void OnDestroy() {
				base.OnDestroy();
				effect_depth_set_list_.Clear();
			}
		}
	}
}
