using System;
using UnityEngine;

namespace CRI
{
    /// <summary>
    /// Movie playback on the screen object it sits on: drives the CriManaPlayer of that object
    /// and keeps the screen's depth, size and mirroring.
    /// </summary>
    public class ManaMoviePlayer : MonoBehaviour
    {
        private CriManaPlayer player_ = null;
        private UITexture screen_ = null;
        private int screen_width_ = 0;
        private int screen_height_ = 0;
        private bool prepare_requested_ = false;
        private bool loop_ = false;

        /// <summary>
        /// The CriManaPlayer of this object, added when missing.
        /// </summary>
        public CriManaPlayer player
        {
            get
            {
                if (player_ == null)
                {
                    player_ = GetComponent<CriManaPlayer>();
                    if (player_ == null)
                    {
                        player_ = gameObject.AddComponent<CriManaPlayer>();
                    }
                }
                return player_;
            }
        }

        public CriManaPlayer.Status status
        {
            get { return player.status; }
        }

        public bool isPause
        {
            get { return player.IsPaused(); }
        }

        void Awake()
        {
            screen_ = GetComponent<UITexture>();
            if (screen_ != null)
            {
                screen_width_ = screen_.width;
                screen_height_ = screen_.height;
            }
        }

        void Update()
        {
            // A registered prepare starts once the player has come to rest.
            if (prepare_requested_ && status == CriManaPlayer.Status.Stop)
            {
                prepare_requested_ = false;
                Prepare(loop_);
            }
        }

        /// <summary>
        /// Sets the movie file; false when the player refuses it.
        /// </summary>
        public bool SetFile(CriFsBinder binder, string file_path, CriManaPlayer.SetMode mode, Func<bool, bool, Shader> shaderDispatchFunction)
        {
            return player.SetFile(binder, file_path, mode);
        }

        public void Prepare()
        {
            player.Prepare();
        }

        public void Prepare(bool loop)
        {
            SetLoop(loop);
            player.Prepare();
        }

        /// <summary>
        /// Prepares on the next frame in which the player is stopped.
        /// </summary>
        public void SetPrepare()
        {
            prepare_requested_ = true;
        }

        public void SetLoop(bool loop)
        {
            loop_ = loop;
            player.Loop(loop);
        }

        public void SetSeek(int frame_no)
        {
            player.SetSeekPosition(frame_no);
        }

        public void Play()
        {
            player.Play();
        }

        public void Stop()
        {
            prepare_requested_ = false;
            player.Stop();
        }

        public void SetSpeed(float speed)
        {
            player.SetSpeed(speed);
        }

        public void SetScreenDepth(int depth)
        {
            if (screen_ != null)
            {
                screen_.depth = depth;
            }
        }

        /// <summary>
        /// Mirrors the screen upside down and/or left to right.
        /// </summary>
        public void SetReverse(bool height, bool width)
        {
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * (width ? -1f : 1f);
            scale.y = Mathf.Abs(scale.y) * (height ? -1f : 1f);
            transform.localScale = scale;
        }

        public void SetScreenSize(int width, int height)
        {
            screen_width_ = width;
            screen_height_ = height;
            if (screen_ != null)
            {
                screen_.width = width;
                screen_.height = height;
            }
        }

        public int GetScreenWidth()
        {
            return screen_width_;
        }

        public int GetScreenHeight()
        {
            return screen_height_;
        }

        void OnDestroy()
        {
            player_ = null;
            screen_ = null;
        }
    }
}
