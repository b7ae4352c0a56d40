/*
 * Wraps CRISoundManager playback for story scenes. Each call does nothing and returns null while
 * is_disabled_sound is true, so cues are not heard while the story skips ahead to a saved read
 * position. Starting BGM or ME also hides the manager's loading animation. Callers must accept a
 * null Coroutine.
 */
using UnityEngine;
using Academy.Common;
using Academy.Story.BaseClass;
namespace Academy {
namespace Story {
public class StorySoundManager : CRISoundManager {
  [SerializeField] private StoryManagerBase manager_;

  public Coroutine PlayStoryBGM(string cue_name, int fadein_time, int fadeout_time, float volume) {
    if (is_disabled_sound) {
      return null;
    }
    manager_.loading_animation.Visible(this, false);
    Debug.Log("PlayBGM : " + cue_name);
    return PlayBGM(cue_name, fadein_time, fadeout_time, volume);
  }

  public Coroutine PlayStoryME(string cue_name, int fadein_time, int fadeout_time, float volume, float auto_stop_time) {
    if (is_disabled_sound) {
      return null;
    }
    manager_.loading_animation.Visible(this, false);
    Debug.Log("PlayME : " + cue_name);
    return PlayME(cue_name, fadein_time, fadeout_time, volume, auto_stop_time);
  }

  public Coroutine PlayStorySE(string cue_name, int count, float volume) {
    if (is_disabled_sound) {
      return null;
    }
    Debug.Log("PlaySE : " + cue_name);
    return PlaySE(cue_name, count, volume);
  }

  public Coroutine StopStoryBGM(int fade_time) {
    if (is_disabled_sound) {
      return null;
    }
    return StopBGM(fade_time);
  }

  public Coroutine StopStoryME(int fade_time) {
    if (is_disabled_sound) {
      return null;
    }
    return StopME(fade_time);
  }

  public Coroutine PauseStoryBGM(bool pause, int fade_time) {
    if (is_disabled_sound) {
      return null;
    }
    return PauseBGM(pause, fade_time);
  }

  public void SetSoundVolume(float volume) {
  }

  /// <summary>
  /// Silent while skipping ahead. In the Story scene, it also stays silent after returning from
  /// battle while continue_text_index is above 1.
  /// </summary>
  public bool is_disabled_sound {
    get {
      if (GameSystem.scene_manager.current_scene_id == (int)SceneName.Story) {
        // The cast assumes manager_ is a StoryManager whenever the Story scene is current; any
        // other type throws.
        var story_manager = (StoryManager)manager_;
        return manager_.is_continue_skipping ||
               (AppGameData.temporary.is_from_battle_in_story_ && story_manager.continue_text_index > 1);
      }
      return manager_.is_continue_skipping;
    }
  }

  void OnDestroy() {
    manager_ = null;
  }
}
} // namespace Story
} // namespace Academy
