/*
 * Creates a pool keyed by the current scene id, fades in, and shows one notice popup once the fade
 * has finished.
 */
using UnityEngine;
using Academy.Common;

namespace Academy.Test
{
	public class TestSceneController : SceneControllerBase
	{
		void Start()
		{
			PoolCreate("ProphecyManager" + GameSystem.scene_manager.current_scene_id, gameObject);
			GameSystem.fade_controller.FadeIn(0, 0f, 0.3f);
		}

		void Update()
		{
			if ( !GameSystem.fade_controller.IsFade() )
			{
				GameSystem.popup_manager.SetPopup(
					0, new Vector2(500, 500), 

																			true, false,
															   string.Concat(
															   	"この画面はプリプロ版では\n",
															   	"実装されていません。") );
				// Disabling the component stops Update, so the popup is set only once.
				enabled = false;
			}
		}
	}
}
