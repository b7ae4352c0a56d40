using NLua;

namespace NLuaGlue.CSharp
{
    /// <summary>
    /// Exposes the methods of NLuaHelper.CSharp.TextWindow to Lua as a library.
    /// Each wrapper reads self from argument 1 and its own arguments from 2 on, clears the
    /// stack, calls the C# method and pushes at most one result.
    /// </summary>
    public class TextWindow : NLuaBinder.BindInterface {
        public void LoadTo (ILuaState lua) {
            lua.L_RequireF (kLibName, OpenLib, false);
            NLuaHelper.Utility.RegisterLib (lua, kLibName);
        }
        private const string kLibName = "CSharp.TextWindow";
        public static int OpenLib (ILuaState lua) {
            lua.SetTop (0);
            var methods = new NameFuncPair[] {
                new NameFuncPair ("SetName", SetName),
                new NameFuncPair ("SetText", SetText),
                new NameFuncPair ("IsBusy", IsBusy),
                new NameFuncPair ("SetVisible", SetVisible),
                new NameFuncPair ("SetSealStoryRate", SetSealStoryRate),
                new NameFuncPair ("SetSealViewMode", SetSealViewMode),
                new NameFuncPair ("GetTextIndex", GetTextIndex),
            };
            lua.L_NewLib (methods);

            // The shared default metatable goes on the library, and the library is its own __index,
            // so instance tables whose metatable is the library find these functions.
            lua.GetField (-1001000, "BindClassDefaultMetaTable");
            lua.SetMetaTable (-2);
            lua.PushValue (-1);
            lua.SetField (-2, "__index");

            NLuaHelper.Utility.SetBindTable (lua, "NLuaHelper.CSharp.TextWindow");
            return 1;
        }
        /// <summary>
        /// The bound object of the table at index 1, or null for a call without method syntax.
        /// </summary>
        private static NLuaHelper.CSharp.TextWindow GetSelf (ILuaState lua) {
            if (!lua.IsTable (1)) { return null; }
            lua.GetField (1, "_this");
            var obj = lua.ToObject (-1) as NLuaHelper.CSharp.TextWindow;
            lua.Pop (1);
            return obj;
        }
        private static int SetName (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetName() is not static."); }
            var name = lua.ToString (2);
            lua.SetTop (0);
            self.SetName (name);
            return 0;
        }
        private static int SetText (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetText() is not static."); }
            var text = lua.ToString (2);
            lua.SetTop (0);
            self.SetText (text);
            return 0;
        }
        private static int IsBusy (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsBusy() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsBusy ());
            return 1;
        }
        private static int SetVisible (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetVisible() is not static."); }
            var visible = lua.ToBoolean (2);
            lua.SetTop (0);
            self.SetVisible (visible);
            return 0;
        }
        private static int SetSealStoryRate (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetSealStoryRate() is not static."); }
            var seal = lua.ToBoolean (2);
            lua.SetTop (0);
            self.SetSealStoryRate (seal);
            return 0;
        }
        private static int SetSealViewMode (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetSealViewMode() is not static."); }
            var seal = lua.ToBoolean (2);
            lua.SetTop (0);
            self.SetSealViewMode (seal);
            return 0;
        }
        private static int GetTextIndex (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("GetTextIndex() is not static."); }
            lua.SetTop (0);
            lua.PushInteger (self.GetTextIndex ());
            return 1;
        }
    }
}
