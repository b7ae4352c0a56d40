/*
 * Keeps a static pool of AtomAudioMixer components on one persistent SoundSpeaker object and sends
 * sound requests to them, either by tag or by sheet and cue. _registerAcf must run first: it
 * builds the pooled mixers plus one BGM mixer and registers the ACF. Cue sheets are tracked by
 * name so a sheet is never added twice. SetSoundData fills two lookup tables, tag to cue and cue
 * to sheet, which the tag-based methods chain through. Playback takes the first mixer at PlayEnd,
 * so a request made while none is free is dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

namespace CRI
{
    public static class AtomAudioPlayer
    {
        /// <summary>
        /// Size of the one-shot pool and so the limit on sounds playing at once outside BGM.
        /// </summary>
        public const int AtomMixerMax = 15;

        public struct CueData
        {
            public string sheet_name;
            public string cue_name;
        }

        public struct ADXFileGroup
        {
            public string acb;
            public string awb;
        }

        public static CriFsBinder binder_
        {
            get;
            private set;
        }

        /// <summary>
        /// Holder of every mixer component; it persists across scene loads through
        /// DontDestroyOnLoad.
        /// </summary>
        static GameObject sound_speaker = null;
        static List<string> cue_sheet_list_ = new List<string>();

        static List<AtomAudioMixer> mixer_list = new List<AtomAudioMixer>();
        static AtomAudioMixer play_bgm_ = null;
        static string bgm_name_ = null;

        /// <summary>
        /// Cue name to sheet name, filled from sound_list_json.
        /// </summary>
        static Dictionary<string, string> sound_list = new Dictionary<string, string>();
        /// <summary>
        /// Tag to cue name. The tag JSON reuses CueData, so each entry's sheet_name field holds the
        /// tag itself.
        /// </summary>
        static Dictionary<string, string> sound_key_list = new Dictionary<string, string>();
        static List<ADXFileGroup> adx_file_group_list = new List<ADXFileGroup>();

        public static Dictionary<string, string> SoundKeyList
        {
            get { return sound_key_list; }
        }

        public static List<ADXFileGroup> ADXFileGroupList
        {
            get { return adx_file_group_list; }
        }

        public static bool isInit
        {
            get;
            private set;
        }

        public static string bgm_name { get { return bgm_name_; } }

        // 初期化.
        public static void _registerAcf(CriFsBinder in_binder, string in_acf_file_path)
        {
            sound_speaker = new GameObject("SoundSpeaker");
            Object.DontDestroyOnLoad(sound_speaker);

            // CriAtomが含まれているか.
            if (Object.FindObjectOfType<CriAtom>() == null)
            {   // 含まれていない.
                CriAtom atom = sound_speaker.AddComponent<CriAtom>();
                atom.dontDestroyOnLoad = true;
            }

            // With AtomMixerMax at 15, the speaker ends up with 16 AtomAudioMixer components, and
            // the last one, play_bgm_, is kept out of mixer_list.
            for (int index = 0; index < AtomMixerMax; ++index)
            {
                AtomAudioMixer tmp = sound_speaker.AddComponent<AtomAudioMixer>();
                mixer_list.Add(tmp);
            }

            play_bgm_ = sound_speaker.AddComponent<AtomAudioMixer>();
            bgm_name_ = null;

            // A null binder registers the ACF by path alone and leaves binder_ untouched; the
            // two-argument _setSheetData later passes binder_ on.
            if (in_binder == null)
            {   // 直接AssetBundleの場合.
                CriAtomEx.RegisterAcf(null, in_acf_file_path);
            }
            else
            {   // CriFsBinder経由で登録.
                binder_ = in_binder;
                CriAtomEx.RegisterAcf(binder_, in_acf_file_path);
            }

            isInit = true;
        }


        /// <summary>
        /// Destroying the speaker object also removes the BGM mixer component. Cue sheets stay
        /// registered here; _delSheetDataAll removes them.
        /// </summary>
        public static void _unregisterAcf()
        {
            foreach (AtomAudioMixer atom_mixer in mixer_list)
            {
                Object.Destroy(atom_mixer);
            }
            mixer_list.Clear();
            Object.Destroy(sound_speaker);
            CriAtomEx.UnregisterAcf();
            isInit = false;
        }

        public static void _setSheetData(string in_sheet_name, string in_acb_path)
        {
            _setSheetData(in_sheet_name, in_acb_path, null, binder_);
        }

        public static void _setSheetData(string in_sheet_name, string in_acb_path, string in_awb_path, CriFsBinder in_binder)
        {
            // A sheet name already in the list makes the call do nothing, even when the file paths
            // differ.
            if (cue_sheet_list_.Contains(in_sheet_name) == false)
            {   // 重複登録の防止.
                CriAtomCueSheet new_cue_sheet = CriAtom.AddCueSheet(in_sheet_name, in_acb_path, in_awb_path, in_binder);
                Debug.Log(string.Format("sheetName:{0}  acbFile:{1}  awbFile:{2}", new_cue_sheet.name, new_cue_sheet.acbFile, new_cue_sheet.awbFile));
                cue_sheet_list_.Add(new_cue_sheet.name);
            }
        }

        /// <summary>
        /// Behaves like the four-argument overload with no AWB path.
        /// </summary>
        public static void _setSheetData(string in_sheet_name, string in_acb_path, CriFsBinder in_binder)
        {
            if (cue_sheet_list_.Contains(in_sheet_name) == false)
            {   // 重複登録の防止.
                CriAtomCueSheet new_cue_sheet = CriAtom.AddCueSheet(in_sheet_name, in_acb_path, null, in_binder);
                Debug.Log(string.Format("sheetName:{0}  acbFile:{1}  awbFile:{2}", new_cue_sheet.name, new_cue_sheet.acbFile, new_cue_sheet.awbFile));
                cue_sheet_list_.Add(new_cue_sheet.name);
            }
        }

        public static void _delSheetData(string in_sheet_name)
        {
            if (cue_sheet_list_.Contains(in_sheet_name) == true)
            {   // 登録されている.
                CriAtom.RemoveCueSheet(in_sheet_name);
                cue_sheet_list_.Remove(in_sheet_name);
            }
        }

        /// <summary>
        /// Removes each listed sheet that CriAtom still returns, skips any already gone, and then
        /// empties the list in every case.
        /// </summary>
        public static void _delSheetDataAll()
        {
            foreach (string sheet_name in cue_sheet_list_)
            {
                if (CriAtom.GetCueSheet(sheet_name) != null)
                {
                    CriAtom.RemoveCueSheet(sheet_name);
                }
            }
            cue_sheet_list_.Clear();
        }


        // Category関連.
        public static void SetVolume(int category_id, float volume)
        {
            CriAtom.SetCategoryVolume(category_id, volume);
        }

        public static void SetVolume(string category, float volume)
        {
            CriAtom.SetCategoryVolume(category, volume);
        }

        public static float GetVolume(string category)
        {
            return CriAtom.GetCategoryVolume(category);
        }

        public static CriAtomExAcb GetAcb(string sheet_name)
        {
            return CriAtom.GetAcb(sheet_name);
        }

        public static void PlayBGM(string tag_name, bool loop)
        {

            // Restarts only when the tag maps to a different cue than the one loaded, so replaying
            // the current BGM tag is ignored; StopBGM and StopAll clear cueName so the same tag
            // can start again. An unknown tag throws KeyNotFoundException from the dictionary.
            if (play_bgm_.cueName != sound_key_list[tag_name])
            {
                // Resolves tag to cue through sound_key_list, then cue to sheet through
                // sound_list.
                play_bgm_.Play(sound_list[sound_key_list[tag_name]], sound_key_list[tag_name], false, loop);
                bgm_name_ = tag_name;
            }
        }

        // SE再生.
        public static void PlayOnce(string sheet_name, string cue_name, bool low_play = false)
        {
            Play(sheet_name, cue_name, low_play, false);
        }

        /// <summary>
        /// Returns without sound when every pooled mixer is busy.
        /// </summary>
        public static void PlayOnce(string tag_name, bool low_play = false)
        {
            AtomAudioMixer mixer = GetMixer();
            if (mixer == null)
            {
                return;
            }
            mixer.Play(sound_list[sound_key_list[tag_name]], sound_key_list[tag_name], low_play);
        }

        // 再生.
        public static CriAtomExPlayback Play(string tag_name, bool loop = false, bool low_play = false)
        {
            AtomAudioMixer mixer = GetMixer();
            if (mixer == null)
            {
                // When no mixer is free the request is dropped and a default-constructed playback
                // is returned.
                return new CriAtomExPlayback();
            }
            return mixer.Play(GetSheetName(sound_key_list[tag_name]), sound_key_list[tag_name], low_play, loop);
        }

        public static CriAtomExPlayback Play(string sheet_name, string cue_name, bool low_play = false, bool loop = false)
        {
            AtomAudioMixer mixer = GetMixer();
            if (mixer == null)
            {
                return new CriAtomExPlayback();
            }
            return mixer.Play(sheet_name, cue_name, low_play, loop);
        }

        public static AtomAudioMixer GetMixer()
        {
            // Scans in list order, so lower-index mixers are reused first; the result is null when
            // none is at PlayEnd.
            var _Mixer = mixer_list.Where(p => p.isPlaying == AtomAudioMixer.PlayStatus.PlayEnd).FirstOrDefault();

            return _Mixer;
        }

        public static AtomAudioMixer GetBGMMixer()
        {
            return play_bgm_;
        }

        /// <summary>
        /// Stops every busy pooled mixer and the BGM mixer; clearing cueName and bgm_name_ lets
        /// PlayBGM restart any tag afterwards.
        /// </summary>
        public static void StopAll()
        {
            foreach (AtomAudioMixer mixer in mixer_list.Where(p => p.isPlaying != AtomAudioMixer.PlayStatus.PlayEnd))
            {
                mixer.CompelStop();
            }
            play_bgm_.CompelStop();
            play_bgm_.cueName = string.Empty;
            bgm_name_ = null;
        }

        public static void StopSe()
        {
            foreach (AtomAudioMixer mixer in mixer_list.Where(p => p.isPlaying != AtomAudioMixer.PlayStatus.PlayEnd))
            {
                mixer.CompelStop();
            }
        }

        /// <summary>
        /// Matches on cue name, so every busy mixer playing that cue is stopped, not only the
        /// first.
        /// </summary>
        public static void StopSe(string in_cue_name)
        {
            foreach (AtomAudioMixer mixer in mixer_list.Where(p => (p.isPlaying != AtomAudioMixer.PlayStatus.PlayEnd) && (p.cueName == in_cue_name )))
            {
                mixer.CompelStop();
            }
        }

        public static void StopBGM()
        {
            play_bgm_.CompelStop();
            play_bgm_.cueName = string.Empty;
            bgm_name_ = null;
        }

        /// <summary>
        /// Does nothing before _registerAcf. Otherwise it pauses or resumes the stored playback of
        /// the BGM mixer and of every pooled mixer, idle ones included.
        /// </summary>
        public static void AllPause(bool sw)
        {
            if (isInit == false)
            {
                return;
            }

            CriAtomExPlayback bgm_back = play_bgm_.playback;
            bgm_back.Pause(sw);
            foreach (AtomAudioMixer mixer in mixer_list)
            {
                mixer.playback.Pause(sw);
            }
        }


        /// <summary>
        /// Clears all three tables and then parses each JSON in its own try block. A JsonException
        /// is logged and leaves only that table empty or partly filled, while the others still
        /// load. A duplicate key is logged and the first entry is kept.
        /// </summary>
        public static void SetSoundData(string sound_list_json, string sound_tag_json, string adx_file_group_json)
        {
            Debug.Log(adx_file_group_json);
            sound_list.Clear();
            sound_key_list.Clear();
            adx_file_group_list.Clear();

            try
            {
                StringBuilder sb1 = new StringBuilder();
                List<CueData> cue_list = LitJson.JsonMapper.ToObject<List<CueData>>(sound_list_json);
                foreach (CueData data in cue_list)
                {
                    sb1.AppendLine(string.Format("Sheet:{0}  cue:{1}", data.sheet_name, data.cue_name));
                    if (sound_list.ContainsKey(data.cue_name))
                    {
                        Debug.LogError("Already : " + data.cue_name);
                    }
                    else
                    {
                        sound_list.Add(data.cue_name, data.sheet_name);
                    }
                }
                Debug.Log(sb1.ToString());
            }
            catch (LitJson.JsonException e)
            {
                Debug.LogException(e);
            }

            try
            {
                StringBuilder sb2 = new StringBuilder();
                List<CueData> cue_tag_list = LitJson.JsonMapper.ToObject<List<CueData>>(sound_tag_json);
                foreach (CueData data in cue_tag_list)
                {
                    sb2.AppendLine(string.Format("Sheet:{0}  cue:{1}", data.sheet_name, data.cue_name));
                    // Keyed on sheet_name because the tag JSON puts the tag there: an entry
                    // {sheet_name: A, cue_name: B} maps tag A to cue B.
                    if (sound_key_list.ContainsKey(data.sheet_name))
                    {
                        Debug.LogError("Already Tag Name : " + data.sheet_name);
                    }
                    else
                    {
                        sound_key_list.Add(data.sheet_name, data.cue_name);
                    }
                }
                Debug.Log(sb2.ToString());
            }
            catch (LitJson.JsonException e)
            {
                Debug.LogException(e);
            }

            try
            {
                // Replaces the list object, so a reference taken earlier from ADXFileGroupList
                // keeps the old contents.
                adx_file_group_list = LitJson.JsonMapper.ToObject<List<ADXFileGroup>>(adx_file_group_json);
            }
            catch (LitJson.JsonException e)
            {
                Debug.LogException(e);
            }
        }

        public static string GetSheetName(string cue_name)
        {
            Debug.Log("Call Cue Name :" + cue_name);
            // Throws KeyNotFoundException for a cue that SetSoundData did not load.
            return sound_list[cue_name];
        }
    }
}
