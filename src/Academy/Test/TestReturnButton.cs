/*
 * A button subclass whose click handler and per-frame update both do nothing.
 */
using UnityEngine;
using Academy;

namespace Academy.Test
{
	public class TestReturnButton : Academy.UI.ButtonTemplate
	{
		public override void Click()
		{

		}

		void Update()
		{

		}
	}
}
