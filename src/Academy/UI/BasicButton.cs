/*
 * Button whose click runs the base handling, then sends each listed method name, with its argument
 * object, to its target GameObject in list order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.UI
{
	public class BasicButton : ButtonTemplate
	{
		[SerializeField] private List<ButtonEvent> event_list = new List<ButtonEvent>();

		public override void Click()
		{
			base.Click();
			foreach( ButtonEvent button_event in event_list ) {
				button_event.target.SendMessage( button_event.method, button_event.obj );
			}
		}
	}

	[System.Serializable]
	public class ButtonEvent
	{
		public GameObject		target;
		public string			method;
		public Object			obj;
	}
}
