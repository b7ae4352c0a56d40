/*
 * Button that sends 0 to its delegate on press and moves the button controller to the next layer,
 * then resets its own layer; on release it sends 1 and moves back a layer.
 */
using UnityEngine;


namespace Academy
{
namespace Prophecy
{
	/// <summary>
	/// フレンド予言ボタン処理
	/// </summary>
	public class FrendProphecyButton : Academy.UI.ButtonTemplate
	{
		public override void Press()
		{
			return_flag = 0;
			
			CallDelegate();
			
			GameSystem.button_controller.NextLayer();
			ResetLayer();
		}
		
		public override void Release()
		{
			return_flag = 1;
			
			CallDelegate();
			GameSystem.button_controller.BackLayer();
		}
		
	}
}
}
