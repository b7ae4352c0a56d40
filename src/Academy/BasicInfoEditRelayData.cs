/*
 * Carries one Common.SceneName, set only by the constructor and read back through the
 * next_scene_name property.
 */
namespace Academy
{
	public class BasicInfoEditRelayData
	{
		Common.SceneName next_scene_name_ = default;

		public BasicInfoEditRelayData (Academy.Common.SceneName in_next_scene)
		{
			next_scene_name_ = in_next_scene;
		}

		public Academy.Common.SceneName next_scene_name{
			get{ 
				return next_scene_name_;
			}
		}
}
}
