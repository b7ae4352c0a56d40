/*
 * Wraps one CRI Atom player as a Unity component that plays one cue at a time and reports its
 * progress through isPlaying. Play stops the previous playback and starts a PlayCheck coroutine.
 * The coroutine marks the mixer Playing and polls the player until it leaves Prep or Playing, then
 * Refresh disposes and rebuilds the player, which returns isPlaying to PlayEnd. AtomAudioPlayer
 * treats PlayEnd as free; CompelStop and OnDisable force that reset early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CRI
{
    public class AtomAudioMixer : MonoBehaviour
    {
        public bool isLoop = false;
        public bool islLowPlay = false;
        public string sheetName = null;
        public string cueName = null;

        public CriAtomExPlayback playback { get; private set; }
        public PlayStatus isPlaying { get; private set; }

        public enum PlayStatus : int
        {
            PlayWait,   // 再生前.
            Playing,    // 再生中.
            PlayEnd,    // 再生停止.
        }

        /// <summary>
        /// Handle to the running PlayCheck, kept so CompelStop can halt it before rebuilding the
        /// player.
        /// </summary>
        IEnumerator play_check_;

        CriAtomExPlayer player_ = null;
        CriAtomEx3dSource surround3d_ = null;


        public void SetCue(string sheet_name, string cue_name)
        {
            isPlaying = PlayStatus.PlayWait;
            sheetName = sheet_name;
            cueName = cue_name;

            CriAtomExAcb acb = AtomAudioPlayer.GetAcb(sheet_name);
            if (acb == null)
            {
                Debug.LogWarning("Not Cue Info to " + cue_name);
            }

            player_.SetCue(acb, cue_name);
        }

        public CriAtomExPlayback Play(string sheet_name, string cue_name, bool low_play = false, bool loop = false)
        {
            Debug.Log(string.Format("SheetName:{0} CueName:{1}", sheet_name, cue_name));
            this.SetCue(sheet_name, cue_name);
            return this.Play(low_play, loop);
        }

        public CriAtomExPlayback Play()
        {
            // Reuses the stored sheetName, cueName, islLowPlay and isLoop; SetCue runs again, so
            // the player is re-cued before it starts.
            return this.Play(this.sheetName, this.cueName, this.islLowPlay, this.isLoop);
        }

        public CriAtomExPlayback Play(bool low_play, bool loop = false)
        {
            // Only a true low_play sets the native renderer; Refresh builds a new player after
            // each playback, so the setting does not carry over.
            if (low_play)
            {
                player_.SetSoundRendererType(CriAtomEx.SoundRendererType.Native);
            }
            playback.Stop();
            player_.Loop(loop);
            // StartCoroutine runs PlayCheck up to its first yield at once, so isPlaying is already
            // Playing before Start; a pool scan later in the same frame cannot hand out this
            // mixer.
            play_check_ = this.PlayCheck();
            StartCoroutine(play_check_);
            playback = player_.Start();
            return playback;
        }

        public void SetStartTime(long startTimeMs)
        {
            player_.SetStartTime(startTimeMs);
        }

        public void SetVolume(float volume)
        {

            player_.SetVolume(volume);
        }

        public void PlayAudioUpdate()
        {
            player_.UpdateAll();
        }

        public void Stop(CriAtomExPlayback play_back)
        {
            play_back.Stop();
        }

        public void Stop()
        {
            player_.Stop();
        }

        /// <summary>
        /// Halts the coroutine first so it cannot run Refresh a second time later, then rebuilds
        /// the player at once instead of waiting for the status to change.
        /// </summary>
        public void CompelStop()
        {
            player_.Stop();
            if (play_check_ != null)
            {
                StopCoroutine(play_check_);
            }
            this.Refresh();
        }

        public void SetFadeInTime(int fade_time = 1000, int state_fade_offset_time = 0)
        {
            player_.SetFadeInTime(fade_time);
            player_.SetFadeInStartOffset(state_fade_offset_time);
        }

        public void SetFadeOutTime(int fade_time = 1000, int end_fade_delay_time = 0)
        {
            player_.SetFadeOutTime(fade_time);
            player_.SetFadeOutEndDelay(end_fade_delay_time);
        }

        public void SetFadeTime(int fadein_time, int fadeout_time, int state_fade_offset_time = 0, int end_fade_delay_time = 0)
        {
            player_.SetFadeInTime(fadein_time);
            player_.SetFadeOutTime(fadeout_time);
            player_.SetFadeInStartOffset(state_fade_offset_time);
            player_.SetFadeOutEndDelay(end_fade_delay_time);
        }

        public void AttachFader()
        {
            player_.AttachFader();
        }

        public void DetachFader()
        {
            player_.DetachFader();
        }


        /// <summary>
        /// New mixers start as PlayEnd, so AtomAudioPlayer.GetMixer can hand them out right away.
        /// </summary>
        protected virtual void init()
        {
            player_ = new CriAtomExPlayer();
            surround3d_ = new CriAtomEx3dSource();
            play_check_ = null;
            isPlaying = PlayStatus.PlayEnd;
        }

        protected virtual void finish()
        {
            isPlaying = PlayStatus.PlayEnd;
            play_check_ = null;
            player_.Dispose();
            player_ = null;
            surround3d_.Dispose();
            surround3d_ = null;
        }

        protected virtual void Refresh()
        {
            this.finish();
            this.init();
        }

        /// <summary>
        /// Example: Play in frame N sets Playing; from frame N+1 it yields while the status is Prep
        /// or Playing, and at any other status the player is disposed and recreated.
        /// </summary>
        protected virtual IEnumerator PlayCheck()
        {
            isPlaying = PlayStatus.Playing;
            yield return null;
            while (player_.GetStatus() == CriAtomExPlayer.Status.Prep || player_.GetStatus() == CriAtomExPlayer.Status.Playing)
            {
                yield return null;
            }
            Refresh();
            play_check_ = null;
        }

        void Awake()
        {
            init();
        }

        void OnEnable()
        {
        }

        void Update()
        {
        }

        void OnDisable()
        {
            // Rebuilds the player whenever the component is disabled, so a re-enabled mixer starts
            // as PlayEnd.
            this.Refresh();
        }

        void OnDestroy()
        {
            finish();
        }
    }
}
