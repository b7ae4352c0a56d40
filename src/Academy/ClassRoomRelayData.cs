/*
 * Carries one boolean, set only by the constructor and exposed read-only through
 * start_user_profile.
 */
namespace Academy
{
	public class ClassRoomRelayData
	{
		private bool start_user_profile_ = false;

		public ClassRoomRelayData(bool in_start_user_profile){
			start_user_profile_ = in_start_user_profile;
		}

		public bool start_user_profile{
			get{
				return start_user_profile_;
			}
		}
	}
}
