/*
 * Wraps the shop teacher's speech balloon, texture and move animation. The shop menus drive these
 * through the getters and StartAnimation.
 */
using UnityEngine;
using System.Collections;

using GameTextBank;
using Academy.UI;

namespace Academy.Shop
{
    public class ShopTeacher : MonoBehaviour
    {
        /// <summary>
        /// Index of the teacher's move for StartAnimation: she curtsies and steps aside (her
        /// balloon closes), or comes back to talk.
        /// </summary>
        public enum TeacherAnimation
        {
            NodCurtsy = 0,
            Talk = 1,
        }

        [SerializeField]
        private SpeechBalloon speech_balloon_ = null;

        [SerializeField]
        private UITexture teacher_texture_ = null;

        [SerializeField]
        private Common.MoveCurveAnimation teacher_move_ = null;

        [SerializeField]
        private Common.SetBinderTexture binder_texture_ = null;

        public UITexture teacher_texture
        {
            get { return teacher_texture_; }
        }

        public SpeechBalloon speech_balloon
        {
            get { return speech_balloon_; }
        }

        /// <summary>
        /// Reports the binder's load status, so callers can tell when LoadTexture has finished.
        /// </summary>
        public Common.SetBinderTexture.LoadStatus binder_status
        {
            get { return binder_texture_.Status; }
        }

        /// <summary>
        /// Index 0 closes the balloon before the move starts; any other index leaves it open. The
        /// index and end callback go to the move animation unchanged, so the callback runs when
        /// that animation reports its end.
        /// </summary>
        public void StartAnimation(int in_index, System.Action in_end = null)
        {
            if (in_index == 0)
            {
                speech_balloon_.Close();
            }

            teacher_move_.StartAnimation(in_index, in_end);
        }

        /// <summary>
        /// Loads the file that TextureList maps to the teacher key through the binder and applies
        /// it in the load callback; in_mono is handed on to the binder.
        /// </summary>
        public IEnumerator LoadTexture(MonoBehaviour in_mono)
        {
            yield return StartCoroutine(binder_texture_.LoadTexture(TextureList.GetFileName("TEACHER_CAITLYN"),
                                delegate(Common.SetBinderTexture p)
                                {
                                    p.Apply();
                                },
                                in_mono));
        }

        void OnDisable()
        {

        }

        void Start()
        {

        }

    }
}
