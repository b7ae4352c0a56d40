namespace NLuaHelper.CSharp
{
    /// <summary>
    /// The special event's Lua engine as its scripts reach it (NLuaGlue.CSharp.SpecialEventLuaEngine),
    /// and the way the engine calls their functions.
    /// </summary>
    public class SpecialEventLuaEngine
    {
        private static SpecialEventLuaEngine current_;

        private Academy.SpecialEvent.SpecialEventLuaEngine target_;

        /// <summary>
        /// The relay of the engine set up last, or null once it is destroyed.
        /// </summary>
        public static SpecialEventLuaEngine current { get { return current_; } }

        public SpecialEventLuaEngine (Academy.SpecialEvent.SpecialEventLuaEngine target) {
            target_ = target;
            current_ = this;
        }

        public bool IsReady () { return target_ != null && target_.is_ready; }

        /// <summary>
        /// Runs the script's global function of that name.
        /// </summary>
        public void CallLuaFunction (string function_name) {
            if (target_ != null) {
                target_.CallFunction (function_name);
            }
        }

        public void Destroy () {
            if (current_ == this) {
                current_ = null;
            }
            target_ = null;
        }
    }
}
