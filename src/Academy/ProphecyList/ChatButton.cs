using UnityEngine;
using Academy.Tutorial;

namespace Academy.ProphecyList
{
	/// <summary>
	/// チャットボタン
	/// </summary>
	public class ChatButton : Academy.UI.ButtonTemplate
	{
		/// <summary>
		/// 初期化行う
		/// </summary>
		public override void OnEnable()
		{
		}

		/// <summary>
		/// クリック処理
		/// </summary>
		public override void Click()
		{
			// The click only forwards to the registered delegate.
			CallDelegate();
		}
	}
}
