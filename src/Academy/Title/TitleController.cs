/*
 * Runs the title scene's setup and teardown. On Start it initialises the scene, creates a pool
 * named after the current scene id, fades in from white and refreshes arcana data and the major
 * arcana alert. On destroy it stops the BGM mixer and puts the saved BGM, SE and notification
 * settings back into effect.
 */
using Academy.Battle;
using Academy.Common;
using Academy.Popup;
using Academy.Story;
using Academy.UI;
using UnityEngine;

namespace Academy.Title
{
	public class TitleController : SceneControllerBase
	{
		[SerializeField]
		private AndroidBackKey android_back_key_;

		[SerializeField]
		private GameObject wall_object_;

		private WebViewController webViewObject;

		public AndroidBackKey android_back_key { get { return android_back_key_; } }

		public void ActiveWallObject(bool in_active)
		{
			wall_object_.SetActive(in_active);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			var bgm_mixer = CRI.AtomAudioPlayer.GetBGMMixer();
			if (bgm_mixer != null)
			{
				bgm_mixer.Stop();
				// Volume returns to 1 so the fade-down does not carry over into later scenes.
				bgm_mixer.SetVolume(1.0f);
			}
			// Saved preferences default to 1 when they were never stored.
			CRI.AtomAudioPlayer.SetVolume("bgm", PlayerPrefs.GetFloat("BGM", 1.0f));
			CRI.AtomAudioPlayer.SetVolume("se", PlayerPrefs.GetFloat("SE", 1.0f));
			AppGameData.temporary.pp_recovery_push_notice_flag_ = PlayerPrefs.GetInt("PP_RECOVERY", 1);
		}

		private void Start()
		{
			Initialize();
			PoolCreate("ProphecyManager" + GameSystem.scene_manager.current_scene_id, gameObject);
			GameSystem.fade_controller.FadeIn(0, 0f, 1.2f, Color.white);

            GameSystem.arcana_manager.AllRefresh();
            GameSystem.instance.major_arcana_arert.init();
        }
    }
}
