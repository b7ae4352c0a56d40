/*
 * Forwards each script call for a story picture to the wrapped Academy.Story.AdvPictureObject and
 * keeps no state. IsLoading and IsFading let a script poll the target's loading and fading flags.
 */
using UnityEngine;

namespace NLuaHelper.CSharp
{
    /// <summary>
    /// A story picture as scripts use it (NLuaGlue.CSharp.AdvPictureObject).
    /// </summary>
    public class AdvPictureObject
    {
        private Academy.Story.AdvPictureObject target_;

        public AdvPictureObject (Academy.Story.AdvPictureObject target) {
            target_ = target;
        }

        public void LoadTexture (string filename, int index) { target_.LoadTexture (filename, index); }
        public void SetVisible (bool visible) { target_.SetVisible (visible); }
        public void SetColor (Color color) { target_.SetColor (color); }
        public void SetAlpha (float alpha) { target_.SetAlpha (alpha); }
        /// <summary>
        /// Scripts pass four plain numbers, which are built here into a Rect with (x, y) as its
        /// minimum corner.
        /// </summary>
        public void SetClipRect (float x, float y, float width, float height) { target_.SetClipRect (new Rect (x, y, width, height)); }
        public void ResetClipRect () { target_.ResetClipRect (); }
        /// <summary>
        /// Unlike AdvCharacter.Fade, the start alpha comes from the script and there is no delay.
        /// </summary>
        public void Fade (float from_alpha, float to_alpha, float fade_time) { target_.Fade (from_alpha, to_alpha, fade_time); }
        public bool IsLoading () { return target_.is_loading; }
        public bool IsFading () { return target_.is_fading; }
    }
}
