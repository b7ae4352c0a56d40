/*
 * Serializable data for one event button: three strings named enable, disable and function, plus
 * position_x and position_y inherited from SettingPosition, all filled by the five-argument
 * constructor.
 */
using UnityEngine;
using LitJson;


namespace Academy.SpecialEvent
{
	[System.Serializable]
	public class SettingButton : SettingPosition 
	{
		public	string	enable		= string.Empty;
		public	string	disable		= string.Empty;
		public	string	function	= string.Empty;

		public SettingButton()
		{
		}

		public SettingButton(string in_enable,  string in_disable, string in_function, int in_x, int in_y)
		{
			enable		= in_enable;
			disable		= in_disable;
			function	= in_function;
			position_x	= in_x;
			position_y	= in_y;
		}
	}
}	// Academy.SpecialEvent
