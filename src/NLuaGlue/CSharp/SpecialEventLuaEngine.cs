using NLua;

namespace NLuaGlue.CSharp
{
    /// <summary>
    /// Exposes the methods of NLuaHelper.CSharp.SpecialEventLuaEngine to Lua as a library.
    /// Each wrapper reads self from argument 1 and its own arguments from 2 on, clears the
    /// stack, calls the C# method and pushes at most one result.
    /// </summary>
    public class SpecialEventLuaEngine : NLuaBinder.BindInterface {
        public void LoadTo (ILuaState lua) {
            lua.L_RequireF (kLibName, OpenLib, false);
            NLuaHelper.Utility.RegisterLib (lua, kLibName);
        }
        private const string kLibName = "CSharp.SpecialEventLuaEngine";
        public static int OpenLib (ILuaState lua) {
            lua.SetTop (0);
            var methods = new NameFuncPair[] {
                new NameFuncPair ("GetEngine", GetEngine),
                new NameFuncPair ("IsReady", IsReady),
            };
            lua.L_NewLib (methods);

            // The shared default metatable goes on the library, and the library is its own __index,
            // so instance tables whose metatable is the library find these functions.
            lua.GetField (-1001000, "BindClassDefaultMetaTable");
            lua.SetMetaTable (-2);
            lua.PushValue (-1);
            lua.SetField (-2, "__index");

            NLuaHelper.Utility.SetBindTable (lua, "NLuaHelper.CSharp.SpecialEventLuaEngine");
            return 1;
        }
        /// <summary>
        /// The bound object of the table at index 1, or null for a call without method syntax.
        /// </summary>
        private static NLuaHelper.CSharp.SpecialEventLuaEngine GetSelf (ILuaState lua) {
            if (!lua.IsTable (1)) { return null; }
            lua.GetField (1, "_this");
            var obj = lua.ToObject (-1) as NLuaHelper.CSharp.SpecialEventLuaEngine;
            lua.Pop (1);
            return obj;
        }
        /// <summary>
        /// Pushes the engine set up last, or nil.
        /// </summary>
        private static int GetEngine (ILuaState lua) {
            lua.SetTop (0);
            NLuaHelper.Utility.PushInstance (lua, "NLuaHelper.CSharp.SpecialEventLuaEngine", NLuaHelper.CSharp.SpecialEventLuaEngine.current);
            return 1;
        }
        private static int IsReady (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsReady() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsReady ());
            return 1;
        }
    }
}
