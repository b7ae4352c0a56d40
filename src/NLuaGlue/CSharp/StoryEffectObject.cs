using NLua;

namespace NLuaGlue.CSharp
{
    /// <summary>
    /// Exposes the methods of NLuaHelper.CSharp.StoryEffectObject to Lua as a library.
    /// Each wrapper reads self from argument 1 and its own arguments from 2 on, clears the
    /// stack, calls the C# method and pushes at most one result.
    /// </summary>
    public class StoryEffectObject : NLuaBinder.BindInterface {
        public void LoadTo (ILuaState lua) {
            lua.L_RequireF (kLibName, OpenLib, false);
            NLuaHelper.Utility.RegisterLib (lua, kLibName);
        }
        private const string kLibName = "CSharp.StoryEffectObject";
        public static int OpenLib (ILuaState lua) {
            lua.SetTop (0);
            var methods = new NameFuncPair[] {
                new NameFuncPair ("Play", Play),
                new NameFuncPair ("Pause", Pause),
                new NameFuncPair ("Hide", Hide),
                new NameFuncPair ("LoopEnd", LoopEnd),
                new NameFuncPair ("SetDepth", SetDepth),
                new NameFuncPair ("IsLoading", IsLoading),
                new NameFuncPair ("IsPlaying", IsPlaying),
            };
            lua.L_NewLib (methods);

            // The shared default metatable goes on the library, and the library is its own __index,
            // so instance tables whose metatable is the library find these functions.
            lua.GetField (-1001000, "BindClassDefaultMetaTable");
            lua.SetMetaTable (-2);
            lua.PushValue (-1);
            lua.SetField (-2, "__index");

            NLuaHelper.Utility.SetBindTable (lua, "NLuaHelper.CSharp.StoryEffectObject");
            return 1;
        }
        /// <summary>
        /// The bound object of the table at index 1, or null for a call without method syntax.
        /// </summary>
        private static NLuaHelper.CSharp.StoryEffectObject GetSelf (ILuaState lua) {
            if (!lua.IsTable (1)) { return null; }
            lua.GetField (1, "_this");
            var obj = lua.ToObject (-1) as NLuaHelper.CSharp.StoryEffectObject;
            lua.Pop (1);
            return obj;
        }
        private static int Play (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("Play() is not static."); }
            lua.SetTop (0);
            self.Play ();
            return 0;
        }
        private static int Pause (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("Pause() is not static."); }
            var pause = lua.ToBoolean (2);
            lua.SetTop (0);
            self.Pause (pause);
            return 0;
        }
        private static int Hide (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("Hide() is not static."); }
            lua.SetTop (0);
            self.Hide ();
            return 0;
        }
        private static int LoopEnd (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("LoopEnd() is not static."); }
            lua.SetTop (0);
            self.LoopEnd ();
            return 0;
        }
        private static int SetDepth (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetDepth() is not static."); }
            var queueIndex = lua.ToInteger (2);
            lua.SetTop (0);
            self.SetDepth (queueIndex);
            return 0;
        }
        private static int IsLoading (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsLoading() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsLoading ());
            return 1;
        }
        private static int IsPlaying (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsPlaying() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsPlaying ());
            return 1;
        }
    }
}
