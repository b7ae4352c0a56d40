/*
 * Loading-scene controller that passes its own object to PoolCreate under a name built from the
 * current scene id, and sets the target frame rate to 30 when finalized.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.Loading
{
    public class LoadingController : SceneControllerBase
    {
        public override void Initialize()
        {
            base.Initialize();

            this.PoolCreate("Loading" + GameSystem.scene_manager.current_scene_id, this.gameObject, false);
        }

        public override void Final()
        {
            Application.targetFrameRate = 30;
        }
    }
}
