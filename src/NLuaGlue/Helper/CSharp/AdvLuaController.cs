/*
 * Exposes the story controller to Lua. GetController is the static entry point: it wraps the
 * instance and pushes it as a table bound under this class's full name, so later script calls
 * reach the instance methods here. Most of those methods forward to the target. The choice calls
 * go quiet while continue-skipping, and the sound calls turn seconds into milliseconds and
 * percentages into fractions. CreateEffect, CreatePicture, GetTextWindow and GetBackground return
 * null when the target has nothing to wrap.
 */
using NLua;
using UnityEngine;

namespace NLuaHelper.CSharp
{
    /// <summary>
    /// What scripts call on the story's Lua controller, in the form the glue
    /// (NLuaGlue.CSharp.AdvLuaController) binds; each call goes on to Academy.Story.AdvLuaController.
    /// </summary>
    public class AdvLuaController
    {
        /// <summary>
        /// Used without a null check; GetController only builds a wrapper when an instance exists.
        /// </summary>
        private Academy.Story.AdvLuaController target_;

        public AdvLuaController (Academy.Story.AdvLuaController target) {
            target_ = target;
        }

        /// <summary>
        /// Lua: pushes the running story controller, or nil when there is none.
        /// </summary>
        public static int GetController (ILuaState lua) {
            Academy.Story.AdvLuaController target = Academy.Story.AdvLuaController.GetInstance ();
            // SetTop(0) drops every argument the script passed. The pushed instance or nil is then
            // the only value left, which matches the return count of 1.
            lua.SetTop (0);
            // This bind name must match the key the library table was stored under with
            // Utility.SetBindTable. Otherwise the fetched metatable is nil and the instance's
            // methods are not found.
            Utility.PushInstance (lua, "NLuaHelper.CSharp.AdvLuaController", target != null ? new AdvLuaController (target) : null);
            return 1;
        }

        /// <summary>
        /// Mirrors is_continue_skipping; the choice methods below check it on every call.
        /// </summary>
        private bool skipping { get { return target_.is_continue_skipping; } }

        private Academy.Story.StoryController story_controller {
            // The as cast yields null when the scene controller is some other type, and
            // IsBusyCharaMakeSystem treats that case as not busy.
            get { return target_.scene_controller_ as Academy.Story.StoryController; }
        }

        public void EnabledOtherAction (bool enabled) { target_.is_ready_other_action = enabled; }
        public void ResaveOpenStory (int chapter_disp_id, int story_id) { target_.ResaveOpenStory (chapter_disp_id, story_id); }
        public void MakeResumeSection () { target_.MakeResumeSection (); }
        public int GetSectionIndex () { return target_.section_index; }

        public void EnabledBattleDarkArcana (bool enabled) { target_.EnabledBattleDarkArcana (enabled); }
        public void EnabledBattleWinOnly (bool enabled) { target_.EnabledBattleWinOnly (enabled); }
        public void EnabledBattleCapture (bool enabled) { target_.EnabledBattleCapture (enabled); }
        public void EnabledBattleBossEffect (bool enabled) { target_.EnabledBattleBossEffect (enabled); }
        public void AddEncounterList (int arcana_id) { target_.AddEncounterList (arcana_id); }
        public void SetupEncounter (int arcana_id) { target_.SetupEncounter (arcana_id); }
        public int GetEncounterStatus () { return target_.battle_status; }
        /// <summary>
        /// The battle just finished was won (its result is 1).
        /// </summary>
        public bool IsWinForBattle () { return target_.battle_result == 1; }

        public void StartSelectCharacter () { target_.StartSelectCharacter (); }
        public int GetSelectCharacterId () { return target_.select_character_id; }

        /// <summary>
        /// The character making screen is not part of the story screen; nothing is started.
        /// </summary>
        public void CreateCharaMakeSystem () { }
        public void DeleteCharaMakeSystem () { }
        public bool IsBusyCharaMakeSystem () {
            // This is busy only while a StoryController is present and its charamake_current_state
            // is non-empty; an empty or null state counts as idle.
            return story_controller != null && !string.IsNullOrEmpty (story_controller.charamake_current_state);
        }

        public void OpenTodayPrint () { target_.OpenTodayPrint (); }
        public bool IsBusyTodayPrint () { return target_.IsBusyTodayPrint (); }

        public void ActiveTextInputSystem (int question_id, string question) { target_.ActiveTextInputSystem (question_id, question); }
        public string GetInputText () { return target_.GetTextInputResult (); }
        public bool IsBusyTextInputSystem () { return target_.IsBusyTextInputSystem (); }
        public bool IsTextInputSuccess () { return target_.IsSuccessTextInputSystem (); }

        public void SetVisibleLookAroundButton (bool visible) { target_.SetVisibleLookAroundButton (visible); }

        public AdvCharacter CreateCharacter (string character_name, int id, bool init_visible) {
            // A new wrapper around whatever the target returns is made on each call.
            return new AdvCharacter (target_.CreateCharacter (character_name, id, init_visible));
        }

        public void FadeIn (Color color, float fade_time, bool change_button_layer) { target_.FadeIn (color, fade_time, change_button_layer); }
        public void FadeOut (Color color, float fade_time, bool change_button_layer) { target_.FadeOut (color, fade_time, change_button_layer); }
        public bool IsFade () { return target_.IsFade (); }
        public void VertexIn (float vertex_time, bool change_button_layer) { target_.VertexIn (vertex_time, change_button_layer); }
        public void VertexOut (float vertex_time, float blur, float vertex, bool change_button_layer) { target_.VertexOut (vertex_time, blur, vertex, change_button_layer); }

        /// <summary>
        /// While skipping, the saved choice is used and nothing is shown.
        /// </summary>
        public void AddChoiceItem (string text, int value) {
            // While skipping, nothing is added and Setup is not called, so no choice list is
            // built; GetChoiceResult is still asked of the target.
            if (skipping) return;
            target_.choice_controller.AddItem (text, value);
        }
        public void SetupChoice () {
            if (skipping) return;
            target_.choice_controller.Setup ();
        }
        public int GetChoiceResult () { return target_.GetChoiceResult (); }
        /// <summary>
        /// Returns false while skipping, so a script that waits on the choice moves on at once.
        /// </summary>
        public bool IsBusyChoice () { return !skipping && target_.choice_controller.is_busy; }

        public void ShakeAll (int shake_type, float shake_power, float shake_time) { target_.ShakeAll (shake_type, shake_power, shake_time); }
        public void EnableMonoTone (bool enable) { target_.EnableMonoTone (enable); }
        public void EnableSepiaTone (bool enable) { target_.EnableSepiaTone (enable); }

        /// <summary>
        /// Sound times from scripts are seconds; fade_mode 0 plays without fading.
        /// </summary>
        public void PlayBGM (string cue_name, int volume, int fade_mode, float fade_time) {
            // fade_time in seconds becomes whole milliseconds, truncated: 1.5 gives 1500 and
            // 0.0009 gives 0. fade_mode 0 ignores fade_time, and the same value is passed for both
            // fade arguments.
            int fade = (fade_mode != 0) ? (int)(fade_time * 1000f) : 0;
            target_.sound_manager.PlayStoryBGM (cue_name, fade, fade, Volume (volume));
        }
        public void PlayME (string cue_name, int volume, int fade_mode, float fade_time, float auto_stop_time) {
            int fade = (fade_mode != 0) ? (int)(fade_time * 1000f) : 0;
            // Uses the same conversion as PlayBGM; auto_stop_time is passed on as given.
            target_.sound_manager.PlayStoryME (cue_name, fade, fade, Volume (volume), auto_stop_time);
        }
        public void PlaySE (string cue_name, int count, float volume) {
            // Unlike the music calls, volume here is already a fraction: 0.5 stays 0.5, while zero
            // or a negative value becomes 1.
            target_.sound_manager.PlayStorySE (cue_name, count, volume > 0f ? volume : 1f);
        }
        /// <summary>
        /// fade_time is an int handed straight to the sound manager, without the
        /// seconds-to-milliseconds step PlayBGM applies.
        /// </summary>
        public void StopBGM (int fade_time) { target_.sound_manager.StopStoryBGM (fade_time); }
        public void StopME (int fade_time) { target_.sound_manager.StopStoryME (fade_time); }
        public void PauseBGM (bool pause, int fade_time) { target_.sound_manager.PauseStoryBGM (pause, fade_time); }
        public void SetSoundVolume (float volume) { target_.sound_manager.SetSoundVolume (volume); }

        public StoryEffectObject CreateEffect (string effect_name) {
            Academy.Story.StoryEffectObject effect = target_.CreateEffect (effect_name);
            // Null from the target stays null instead of becoming a wrapper around nothing.
            return effect != null ? new StoryEffectObject (effect) : null;
        }
        public AdvPictureObject CreatePicture (string picture_name) {
            Academy.Story.AdvPictureObject picture = target_.CreatePicture (picture_name);
            return picture != null ? new AdvPictureObject (picture) : null;
        }

        public void ScrollToCharacter (int character_id, float time, bool center) { target_.ScrollToCharacter (character_id, time, center, 0f); }
        public void ScrollToPositionX (float position_x, float time, bool center, float adjust_x) { target_.ScrollToPositionX (position_x, time, center, adjust_x); }
        public void SetAutoLoopScroll (float from_x, float to_x, float interval_time) { target_.SetAutoLoopScroll (from_x, to_x, interval_time); }
        public void SetAutoScroll (float amount_x, float interval_time) { target_.SetAutoLoopScroll (amount_x, interval_time); }

        public TextWindow GetTextWindow () {
            // A fresh wrapper is made per call, so two calls give different objects over the same
            // window.
            return target_.text_window != null ? new TextWindow (target_.text_window) : null;
        }
        public AdvBackground GetBackground () {
            return target_.background != null ? new AdvBackground (target_.background) : null;
        }

        public bool IsNotUser () { return target_.is_not_user; }
        public bool IsPlayerMale () { return target_.is_player_male; }
        public bool IsTutorialMode () { return target_.is_tutorial_mode; }
        public bool IsCompletedReading () { return target_.is_completed_reading; }
        public bool IsContinueSkipping () { return target_.is_continue_skipping; }
        public bool IsScrolling () { return target_.scrolling; }
        public bool IsShaking () { return target_.shaking; }

        // A volume of 0 (or none given) plays at full volume; otherwise it is a percentage.
        private static float Volume (int volume) {
            // Nothing caps the result: 80 gives 0.8, 150 gives 1.5 and -5 gives 1.
            return volume > 0 ? volume / 100f : 1f;
        }
    }
}
