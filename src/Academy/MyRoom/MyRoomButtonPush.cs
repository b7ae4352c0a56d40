/*
 * A button whose click only runs the delegate registered on ButtonTemplate.
 */
using UnityEngine;
using Academy.Common;
using Academy.UI;

namespace Academy.MyRoom
{
	public class MyRoomButtonPush : ButtonTemplate
	{
		public override void Click()
		{
			CallDelegate();
		}
	}
}
