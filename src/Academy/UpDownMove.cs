/*
 * Bobs a UI object up and down with iTween. MoveStart tweens the local y to default_pos_.y +
 * move_, once, looping or ping-ponging, and is_play_ stops a second start until MoveStop or
 * Restart clears it. OnEnable can record or restore the start position and start the motion on its
 * own.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Academy
{
namespace UI
{
    /// <summary>
    /// UIが上下に移動するスクリプト
    /// </summary>
    public class UpDownMove : MonoBehaviour
    {
        [Serializable]
        enum LoopType
        {
            None = 0,
            Loop,
            PingPong,
        }

        [SerializeField]
        private float time_ = 1.0f;
        [SerializeField]
        private float move_ = 20;
        [SerializeField]
        private float delay_ = 0;
        [SerializeField]
        private LoopType loop_type_ = LoopType.PingPong;
        [SerializeField]
        private bool start_ = false;
        [SerializeField]
        private bool debug_ = false;
        [SerializeField]
        private bool is_default_pos_ = false;

        /// <summary>
        /// Set by MoveStart and cleared by MoveStop; Pause and Resume leave it unchanged.
        /// </summary>
        private bool is_play_ = false;
        private Vector3 default_pos_ = new Vector3();
        private bool has_default_pos_ = false;


        public void MoveStart()
        {
            if(is_play_) return ;
            if( is_default_pos_ )
            {
                // The first call stores the position and later
                // calls snap back to it.
                if( has_default_pos_ ) 
                {
                    transform.localPosition = default_pos_;
                }
                else
                {
                    default_pos_ = transform.localPosition;
                    has_default_pos_ = true;
                }
            }
            Hashtable param = new Hashtable();
            // The target is an absolute y based on default_pos_, which stays (0,0,0) unless it has
            // been captured here or in OnEnable; in that case the object moves to y = move_.
            float target_height = default_pos_.y + move_;
            param.Add("y", target_height);
            param.Add("time", time_);
            param.Add("delay", delay_);
            param.Add("islocal", true);

            // LoopType.None adds no looptype, so the tween plays once.
            switch (loop_type_)
            {
                case LoopType.Loop:
                    param.Add("looptype", iTween.LoopType.loop);
                    break;
                case LoopType.PingPong:
                    param.Add("looptype", iTween.LoopType.pingPong);
                    break;
            }

            param.Add("easetype", iTween.EaseType.easeInOutQuad);

            iTween.MoveTo(this.gameObject, param);
            is_play_ = true;
            // Re-enables the component, so a later OnEnable can run the start_ and debug_ steps
            // again.
            enabled = true;
        }

        public void MoveStop()
        {
            iTween.Stop(this.gameObject);
            is_play_ = false;
        }

        public void Pause()
        {
            iTween.Pause(gameObject);
        }


        public void Resume()
        {
            iTween.Resume(gameObject);
        }

        public void Restart()
        {
            // Snaps back before stopping and starting again, so the new tween measures from
            // default_pos_.
            transform.localPosition = default_pos_;
            is_play_ = false;
            MoveStop();
            MoveStart();
        }

        void OnEnable()
        {
            if (debug_)
            {
                // With debug_ set, every enable puts the object back at the recorded position and
                // stops the running tween.
                if ( has_default_pos_ ) 
                {
                    transform.localPosition = default_pos_;
                }
                else
                {
                    default_pos_ = transform.localPosition;
                    has_default_pos_ = true;
                }
                MoveStop();
                is_play_ = false;
            }
            // With start_ set, the motion begins whenever the component is enabled.
            if (start_)
            {
                MoveStart();
            }

        }
    }

}
}
