/*
 * Bootstraps each scene: Awake creates GameSystem if absent, polls the optional SceneAtlasManager
 * each frame until is_complete, then passes its serialized settings to LoadInstance and destroys
 * itself.
 */
using UnityEngine;
using System.Collections;

namespace Academy {
	public class GameSystemInitializer : MonoBehaviour {
		[SerializeField] private bool use_launcher_ = false;
		[SerializeField] private bool destroy_header_ = false;
		[SerializeField] private Transform ui_root_ = null;
		[SerializeField] private Academy.Common.SceneControllerBase scene_controller_ = null;
		[SerializeField] private SceneAtlasManager atlas_manager_ = null;

		private void Awake()
		{
			if( null == GameSystem.instance ) { GameSystem.Initialize(); }

			if (null != atlas_manager_)
			{
				StartCoroutine(LoadAtlasManager());

			}
			else
			{
				OnLoadComplete();
			}
		}

		private IEnumerator LoadAtlasManager()
		{
			while(null != atlas_manager_ && atlas_manager_.is_complete == false)
			{
				yield return 0;
			}

			OnLoadComplete();
		}

		private void OnLoadComplete()
		{
			GameSystem.instance.LoadInstance( use_launcher_, ui_root_, scene_controller_ , destroy_header_ );
			Destroy(gameObject);
		}
	}
}
