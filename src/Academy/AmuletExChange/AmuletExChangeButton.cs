/*
 * Exchange button that hands its stored ExChangeRate to a delegate on click, doing nothing while
 * no delegate is set; both references are cleared on destroy.
 */
using System;

namespace Academy.AmuletExChange
{
	public class AmuletExChangeButton : Academy.UI.ButtonTemplate
	{
		public API.AmuletChangeInfoData.ExChangeRate return_flag { get; set; }
		Action<API.AmuletChangeInfoData.ExChangeRate> call_flag_;

		public override void Click( )
		{
			CallDelegate( );
		}

		public void CallDelegate( ) {
			if( call_flag_ == null )		return;
			call_flag_ ( return_flag );
		}

		public void SetDelegate( Action<API.AmuletChangeInfoData.ExChangeRate> in_ex_change_rate ) {
			call_flag_ = in_ex_change_rate;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			return_flag = null;
			call_flag_ = null;
		}
	}
}
