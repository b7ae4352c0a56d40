using UnityEngine;

namespace Academy.UI
{
	/**@file DecisionButton.cs
     * @brief 決定ボタンクラス
     * @date 2014/08/23
     */

	/**@class DecisionButton
     * @brief 決定ボタンクラス
     * @date 2014/08/23
     */
	public class DecisionButton : ButtonTemplate {

		//--------------------------------------------------------------
		//------------------------- 関数 -------------------------------
		//--------------------------------------------------------------
		/**@fn Click
     * @brief クリック時の処理
     * @date 2014/08/23
     */
		public override void Click()
		{
			// Clicking only runs the delegate set on the ButtonTemplate base.
			CallDelegate();
		}

	}
}
