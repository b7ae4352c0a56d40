/*
 * Registers a Lua library of wrappers for the background object and routes each method call to the
 * C# object held in the calling table's _this field. LoadTo gets OpenLib run through L_RequireF,
 * and OpenLib builds the function table and links it to the shared default metatable. Each wrapper
 * finds its object with GetSelf before reading the rest of the stack.
 */
using NLua;

namespace NLuaGlue.CSharp
{
    /// <summary>
    /// Exposes the methods of NLuaHelper.CSharp.AdvBackground to Lua as a library.
    /// Each wrapper reads self from argument 1 and its own arguments from 2 on, clears the
    /// stack, calls the C# method and pushes at most one result.
    /// </summary>
    public class AdvBackground : NLuaBinder.BindInterface {
        public void LoadTo (ILuaState lua) {
            // With false the library is not also stored as a global, and OpenLib runs only when
            // this name is not yet loaded in the state.
            lua.L_RequireF (kLibName, OpenLib, false);
            NLuaHelper.Utility.RegisterLib (lua, kLibName);
        }
        private const string kLibName = "CSharp.AdvBackground";
        public static int OpenLib (ILuaState lua) {
            // Clears what require passes in, so the library table is alone on the stack and index
            // -2 below refers to it once the metatable is pushed.
            lua.SetTop (0);
            var methods = new NameFuncPair[] {
                new NameFuncPair ("LoadTexture", LoadTexture),
                new NameFuncPair ("SetVisible", SetVisible),
                new NameFuncPair ("FadeIn", FadeIn),
                new NameFuncPair ("FadeOut", FadeOut),
                new NameFuncPair ("Shake", Shake),
                new NameFuncPair ("IsLoading", IsLoading),
                new NameFuncPair ("IsShaking", IsShaking),
                new NameFuncPair ("IsFading", IsFading),
            };
            lua.L_NewLib (methods);

            // The shared default metatable goes on the library, and the library is its own __index,
            // so instance tables whose metatable is the library find these functions.
            lua.GetField (-1001000, "BindClassDefaultMetaTable");
            lua.SetMetaTable (-2);
            lua.PushValue (-1);
            lua.SetField (-2, "__index");

            NLuaHelper.Utility.SetBindTable (lua, "NLuaHelper.CSharp.AdvBackground");
            // The single result is the library table that L_RequireF records under kLibName.
            return 1;
        }
        /// <summary>
        /// The bound object of the table at index 1, or null for a call without method syntax.
        /// </summary>
        private static NLuaHelper.CSharp.AdvBackground GetSelf (ILuaState lua) {
            // A call with dot syntax and no table argument gives null, and so does a table whose
            // _this is missing or of another type, because the as cast yields null.
            if (!lua.IsTable (1)) { return null; }
            lua.GetField (1, "_this");
            var obj = lua.ToObject (-1) as NLuaHelper.CSharp.AdvBackground;
            // Removes the _this value so the arguments are back at index 2 onward.
            lua.Pop (1);
            return obj;
        }
        private static int LoadTexture (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("LoadTexture() is not static."); }
            // Read before SetTop(0) discards all arguments; a missing or non-numeric argument
            // reads as 0.
            var id = lua.ToInteger (2);
            lua.SetTop (0);
            self.LoadTexture (id);
            return 0;
        }
        private static int SetVisible (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetVisible() is not static."); }
            // A missing argument is nil and reads as false.
            var visible = lua.ToBoolean (2);
            lua.SetTop (0);
            self.SetVisible (visible);
            return 0;
        }
        private static int FadeIn (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("FadeIn() is not static."); }
            lua.SetTop (0);
            self.FadeIn ();
            return 0;
        }
        private static int FadeOut (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("FadeOut() is not static."); }
            lua.SetTop (0);
            self.FadeOut ();
            return 0;
        }
        private static int Shake (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("Shake() is not static."); }
            var shakeType = lua.ToInteger (2);
            // Lua numbers are doubles narrowed to float here; obj:Shake(1, 2.5) passes shakeType
            // 1, power 2.5 and time 0 because argument 4 is absent.
            var power = (float) lua.ToNumber (3);
            var time = (float) lua.ToNumber (4);
            lua.SetTop (0);
            self.Shake (shakeType, power, time);
            return 0;
        }
        private static int IsLoading (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsLoading() is not static."); }
            lua.SetTop (0);
            // The boolean is pushed onto the emptied stack, so it is the one value that the return
            // count of 1 hands back.
            lua.PushBoolean (self.IsLoading ());
            return 1;
        }
        private static int IsShaking (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsShaking() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsShaking ());
            return 1;
        }
        private static int IsFading (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsFading() is not static."); }
            lua.SetTop (0);
            lua.PushBoolean (self.IsFading ());
            return 1;
        }
    }
}
