/*
 * Button that, when clicked, sends the configured message name to the popup base object so a
 * method of that name runs there.
 */
using UnityEngine;


namespace Academy
{
namespace Prophecy
{
	/// <summary>
	/// 回答履歴ボタン処理
	/// </summary>
	public class AnswerPopupButton : Academy.UI.ButtonTemplate
	{
		[SerializeField]
		private GameObject popup_base_object_ = null;
		[SerializeField]
		private string send_message_ = null;


		public override void Click()
		{
			popup_base_object_.gameObject.SendMessage(send_message_);
		}
	}
}
}
