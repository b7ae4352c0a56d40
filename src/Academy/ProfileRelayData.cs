/*
 * Carries one Common.SceneName, set only by the constructor and read back through next_scene_name.
 */
namespace Academy
{
	public class ProfileRelayData
	{
		Common.SceneName next_scene_name_ = default;
		
		public ProfileRelayData(Academy.Common.SceneName in_next_scene_name){
			next_scene_name_ = in_next_scene_name;
		}

		public Academy.Common.SceneName next_scene_name{
			get{ 
				return next_scene_name_;
			}
		}
	}

}
