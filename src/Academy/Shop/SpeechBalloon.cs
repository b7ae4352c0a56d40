using System;
using UnityEngine;

namespace Academy.Shop
{
    /// <summary>
    /// The guide's speech balloon: a text in a balloon sized by the caller. Open without
    /// arguments shows the last text again.
    /// </summary>
    public class SpeechBalloon : MonoBehaviour
    {
        [SerializeField]
        private GameObject root_ = null;

        [SerializeField]
        private UIWidget balloon_ = null;

        [SerializeField]
        private UILabel label_ = null;

        private string text_ = string.Empty;
        private int width_ = 0;
        private int height_ = 0;

        /// <summary>
        /// Shows in_text in a balloon of in_width by in_height, then calls in_end.
        /// </summary>
        public void Open(string in_text, int in_width, int in_height, Action in_end = null)
        {
            text_ = in_text;
            width_ = in_width;
            height_ = in_height;
            Open();
            if (in_end != null)
            {
                in_end();
            }
        }

        /// <summary>
        /// Shows in_text in the balloon at the size it last had.
        /// </summary>
        public void Open(string in_text)
        {
            text_ = in_text;
            Open();
        }

        public void Open()
        {
            label_.text = text_;
            balloon_.width = width_;
            balloon_.height = height_;
            root_.SetActive(true);
        }

        public void Close()
        {
            root_.SetActive(false);
        }

        public bool IsOpen()
        {
            return root_.activeSelf;
        }

        void OnDestroy()
        {
            root_ = null;
            balloon_ = null;
            label_ = null;
        }
    }
}
