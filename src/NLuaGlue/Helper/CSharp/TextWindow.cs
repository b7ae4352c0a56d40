/*
 * Forwards each script call for the story text window to the wrapped Academy.Story.TextWindow. The
 * two Seal methods write its fields directly instead of calling a method.
 */
namespace NLuaHelper.CSharp
{
    /// <summary>
    /// The story's text window as scripts use it (NLuaGlue.CSharp.TextWindow).
    /// </summary>
    public class TextWindow
    {
        /// <summary>
        /// Used unchecked; GetTextWindow builds this wrapper only when the text window exists.
        /// </summary>
        private Academy.Story.TextWindow target_;

        public TextWindow (Academy.Story.TextWindow target) {
            target_ = target;
        }

        public void SetName (string name) { target_.SetName (name); }
        public void SetText (string text) { target_.SetText (text); }
        public bool IsBusy () { return target_.is_busy; }
        public void SetVisible (bool visible) { target_.SetVisible (visible); }
        public void SetSealStoryRate (bool seal) { target_.seal_story_rate = seal; }
        public void SetSealViewMode (bool seal) { target_.seal_view_mode = seal; }
        public int GetTextIndex () { return target_.current_text_index; }
    }
}
