/*
 * Forwards each script call for the story background to the wrapped Academy.Story.AdvBackground.
 * The Is methods read its flags so a script can wait on a load, shake or fade.
 */
namespace NLuaHelper.CSharp
{
    /// <summary>
    /// The story background as scripts use it (NLuaGlue.CSharp.AdvBackground).
    /// </summary>
    public class AdvBackground
    {
        /// <summary>
        /// Every member uses this reference without a check, so the wrapper needs a live
        /// background.
        /// </summary>
        private Academy.Story.AdvBackground target_;

        public AdvBackground (Academy.Story.AdvBackground target) {
            target_ = target;
        }

        public void LoadTexture (int id) { target_.LoadTexture (id); }
        public void SetVisible (bool visible) { target_.SetVisible (visible); }
        public void FadeIn () { target_.FadeIn (); }
        public void FadeOut () { target_.FadeOut (); }
        public void Shake (int shake_type, float power, float time) { target_.Shake (shake_type, power, time); }
        public bool IsLoading () { return target_.is_loading; }
        public bool IsShaking () { return target_.is_shaking; }
        public bool IsFading () { return target_.is_fading; }
    }
}
