using UnityEngine;
using Academy.MyRoom;

namespace Academy.ClassRoom
{
	/// <summary>
	/// The banners of the events now open, shown with the ranking event menu.
	/// </summary>
	public class ClassRoomOpenEvent : ClassRoomObjectBase
	{
		[SerializeField]
		private NoticeInfo notice_info_;

		public NoticeInfo notice_info { get { return notice_info_; } }

		public override void Hide( HideStates hide_status )
		{
			base.Hide( hide_status );
			switch( hide_status )
			{
			case HideStates.Display:
				gameObject.SetActive( true );
				notice_info_.NoticeBannerActive( true );
				break;
			case HideStates.Hide:
				notice_info_.NoticeBannerActive( false );
				gameObject.SetActive( false );
				break;
			}
		}
	}
}
