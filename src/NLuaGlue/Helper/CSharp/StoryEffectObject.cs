/*
 * Forwards each script call for a story effect to the wrapped Academy.Story.StoryEffectObject.
 * IsLoading and IsPlaying read its flags so a script can poll them.
 */
namespace NLuaHelper.CSharp
{
    /// <summary>
    /// A story effect as scripts use it (NLuaGlue.CSharp.StoryEffectObject).
    /// </summary>
    public class StoryEffectObject
    {
        /// <summary>
        /// Used unchecked by every member; CreateEffect only builds this wrapper for a non-null
        /// effect.
        /// </summary>
        private Academy.Story.StoryEffectObject target_;

        public StoryEffectObject (Academy.Story.StoryEffectObject target) {
            target_ = target;
        }

        public void Play () { target_.Play (); }
        public void Pause (bool pause) { target_.Pause (pause); }
        public void Hide () { target_.Hide (); }
        public void LoopEnd () { target_.LoopEnd (); }
        public void SetDepth (int queue_index) { target_.SetDepth (queue_index); }
        public bool IsLoading () { return target_.is_loading; }
        public bool IsPlaying () { return target_.playing; }
    }
}
