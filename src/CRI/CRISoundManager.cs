using System.Collections;
using UnityEngine;
using CRI;

namespace Academy.Common
{
    /// <summary>
    /// A scene's own BGM, ME and SE players on top of the Atom mixers. Each play or stop runs as a
    /// coroutine that ends when its fade has finished, so callers can yield on it. The playing BGM
    /// and ME (cue, fade-out time, volume) can be read back for saving.
    /// </summary>
    public class CRISoundManager : MonoBehaviour
    {
        /// <summary>
        /// What one channel is playing.
        /// </summary>
        private class ChannelState
        {
            public AtomAudioMixer mixer;
            public string cue_name = string.Empty;
            public int fadeout_time = 0;
            public float volume = 1f;

            public bool is_playing
            {
                get { return !string.IsNullOrEmpty(cue_name); }
            }
        }

        private ChannelState bgm_ = null;
        private ChannelState me_ = null;
        private IEnumerator me_auto_stop_ = null;

        protected virtual void Awake()
        {
            bgm_ = new ChannelState();
            bgm_.mixer = gameObject.AddComponent<AtomAudioMixer>();
            me_ = new ChannelState();
            me_.mixer = gameObject.AddComponent<AtomAudioMixer>();
        }

        #region BGM
        /// <summary>
        /// Plays a looping BGM. The same cue already playing only takes the new volume; another
        /// BGM is faded out first.
        /// </summary>
        public Coroutine PlayBGM(string cue_name, int fadein_time, int fadeout_time, float volume = 1f)
        {
            return StartCoroutine(PlayChannel(bgm_, cue_name, fadein_time, fadeout_time, volume, true));
        }

        public Coroutine StopBGM(int fade_time = 0)
        {
            return StartCoroutine(StopChannel(bgm_, fade_time));
        }

        /// <summary>
        /// Pauses or resumes the BGM after fade_time milliseconds.
        /// </summary>
        public Coroutine PauseBGM(bool pause, int fade_time)
        {
            return StartCoroutine(PauseChannel(bgm_, pause, fade_time));
        }

        public string GetPlayingBGMCueName()
        {
            return bgm_.cue_name;
        }

        public int GetPlayingBGMFadeOut()
        {
            return bgm_.fadeout_time;
        }

        public float GetPlayingBGMVolume()
        {
            return bgm_.volume;
        }
        #endregion

        #region ME
        /// <summary>
        /// Plays a music effect; with auto_stop_time above zero it stops itself after that many
        /// seconds.
        /// </summary>
        public Coroutine PlayME(string cue_name, int fadein_time, int fadeout_time, float volume, float auto_stop_time)
        {
            if (me_auto_stop_ != null)
            {
                StopCoroutine(me_auto_stop_);
                me_auto_stop_ = null;
            }
            Coroutine play = StartCoroutine(PlayChannel(me_, cue_name, fadein_time, fadeout_time, volume, false));
            if (auto_stop_time > 0f)
            {
                me_auto_stop_ = AutoStopME(auto_stop_time, fadeout_time);
                StartCoroutine(me_auto_stop_);
            }
            return play;
        }

        public Coroutine StopME(int fade_time = 0)
        {
            if (me_auto_stop_ != null)
            {
                StopCoroutine(me_auto_stop_);
                me_auto_stop_ = null;
            }
            return StartCoroutine(StopChannel(me_, fade_time));
        }

        public string GetPlayingMECueName()
        {
            return me_.cue_name;
        }

        public int GetPlayingMEFadeOut()
        {
            return me_.fadeout_time;
        }

        public float GetPlayingMEVolume()
        {
            return me_.volume;
        }

        private IEnumerator AutoStopME(float auto_stop_time, int fadeout_time)
        {
            yield return new WaitForSeconds(auto_stop_time);
            me_auto_stop_ = null;
            yield return StartCoroutine(StopChannel(me_, fadeout_time));
        }
        #endregion

        #region SE
        /// <summary>
        /// Plays a sound effect count times in a row on a free Atom mixer.
        /// </summary>
        public Coroutine PlaySE(string cue_name, int count, float volume)
        {
            return StartCoroutine(PlaySECoroutine(cue_name, count, volume));
        }

        private IEnumerator PlaySECoroutine(string cue_name, int count, float volume)
        {
            for (int i = 0; i < Mathf.Max(1, count); ++i)
            {
                AtomAudioMixer mixer = AtomAudioPlayer.GetMixer();
                if (mixer == null)
                {
                    yield break;
                }
                mixer.SetCue(AtomAudioPlayer.GetSheetName(cue_name), cue_name);
                mixer.SetVolume(volume);
                mixer.Play(false, false);
                while (mixer.isPlaying == AtomAudioMixer.PlayStatus.Playing)
                {
                    yield return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Stops BGM, ME and this scene's sound effects at once.
        /// </summary>
        public void AllStop()
        {
            StopAllCoroutines();
            me_auto_stop_ = null;
            bgm_.mixer.CompelStop();
            bgm_.cue_name = string.Empty;
            me_.mixer.CompelStop();
            me_.cue_name = string.Empty;
            AtomAudioPlayer.StopSe();
        }

        private IEnumerator PlayChannel(ChannelState channel, string cue_name, int fadein_time, int fadeout_time, float volume, bool loop)
        {
            if (channel.is_playing && channel.cue_name == cue_name)
            {
                channel.volume = volume;
                channel.fadeout_time = fadeout_time;
                channel.mixer.SetVolume(volume);
                yield break;
            }

            if (channel.is_playing)
            {
                yield return StartCoroutine(StopChannel(channel, channel.fadeout_time));
            }

            channel.cue_name = cue_name;
            channel.fadeout_time = fadeout_time;
            channel.volume = volume;

            channel.mixer.SetCue(AtomAudioPlayer.GetSheetName(cue_name), cue_name);
            channel.mixer.SetFadeTime(fadein_time, fadeout_time);
            channel.mixer.SetVolume(volume);
            channel.mixer.Play(false, loop);

            if (fadein_time > 0)
            {
                yield return new WaitForSeconds(fadein_time / 1000f);
            }
        }

        private IEnumerator StopChannel(ChannelState channel, int fade_time)
        {
            if (!channel.is_playing)
            {
                yield break;
            }
            channel.cue_name = string.Empty;
            channel.mixer.SetFadeOutTime(fade_time);
            channel.mixer.Stop();
            if (fade_time > 0)
            {
                yield return new WaitForSeconds(fade_time / 1000f);
            }
            channel.mixer.CompelStop();
        }

        private IEnumerator PauseChannel(ChannelState channel, bool pause, int fade_time)
        {
            if (fade_time > 0)
            {
                yield return new WaitForSeconds(fade_time / 1000f);
            }
            channel.mixer.playback.Pause(pause);
        }

        protected virtual void OnDestroy()
        {
            bgm_ = null;
            me_ = null;
        }
    }
}
