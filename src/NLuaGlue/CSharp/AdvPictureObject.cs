/*
 * Builds the Lua library for picture objects and routes each Lua method call to the C# object
 * stored in the calling table's _this field. LoadTo leads through L_RequireF to OpenLib, which
 * makes the function table, gives it the shared default metatable and makes it its own __index.
 * Each wrapper takes self with GetSelf, copies its arguments off the stack and clears the stack
 * before the C# call.
 */
using NLua;

namespace NLuaGlue.CSharp
{
    /// <summary>
    /// Exposes the methods of NLuaHelper.CSharp.AdvPictureObject to Lua as a library.
    /// Each wrapper reads self from argument 1 and its own arguments from 2 on, clears the
    /// stack, calls the C# method and pushes at most one result.
    /// </summary>
    public class AdvPictureObject : NLuaBinder.BindInterface {
        public void LoadTo (ILuaState lua) {
            // Passing false keeps the library out of the globals; OpenLib is called only if this
            // name is not already loaded.
            lua.L_RequireF (kLibName, OpenLib, false);
            NLuaHelper.Utility.RegisterLib (lua, kLibName);
        }
        private const string kLibName = "CSharp.AdvPictureObject";
        public static int OpenLib (ILuaState lua) {
            // Empties the stack first so the table made by L_NewLib is the only value and the
            // negative indices below point at it.
            lua.SetTop (0);
            var methods = new NameFuncPair[] {
                new NameFuncPair ("LoadTexture", LoadTexture),
                new NameFuncPair ("SetVisible", SetVisible),
                new NameFuncPair ("SetColor", SetColor),
                new NameFuncPair ("SetAlpha", SetAlpha),
                new NameFuncPair ("SetClipRect", SetClipRect),
                new NameFuncPair ("ResetClipRect", ResetClipRect),
                new NameFuncPair ("Fade", Fade),
                new NameFuncPair ("IsLoading", IsLoading),
                new NameFuncPair ("IsFading", IsFading),
            };
            // Leaves a new table on top of the stack with one field for each name and function
            // pair.
            lua.L_NewLib (methods);

            // The shared default metatable goes on the library, and the library is its own __index,
            // so instance tables whose metatable is the library find these functions.
            lua.GetField (-1001000, "BindClassDefaultMetaTable");
            lua.SetMetaTable (-2);
            lua.PushValue (-1);
            lua.SetField (-2, "__index");

            NLuaHelper.Utility.SetBindTable (lua, "NLuaHelper.CSharp.AdvPictureObject");
            // The library table is the one result, which L_RequireF records for kLibName.
            return 1;
        }
        /// <summary>
        /// The bound object of the table at index 1, or null for a call without method syntax.
        /// </summary>
        private static NLuaHelper.CSharp.AdvPictureObject GetSelf (ILuaState lua) {
            // Only a table first argument can carry _this; dot-syntax calls and tables holding
            // another type both end in null through the as cast.
            if (!lua.IsTable (1)) { return null; }
            lua.GetField (1, "_this");
            var obj = lua.ToObject (-1) as NLuaHelper.CSharp.AdvPictureObject;
            // Pops the _this value so arguments stay at index 2 onward.
            lua.Pop (1);
            return obj;
        }
        private static int LoadTexture (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("LoadTexture() is not static."); }
            // Both arguments are taken before SetTop(0) wipes the stack.
            var file = lua.ToString (2);
            var index = lua.ToInteger (3);
            lua.SetTop (0);
            self.LoadTexture (file, index);
            // Returning 0 gives the Lua caller no values.
            return 0;
        }
        private static int SetVisible (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetVisible() is not static."); }
            var visible = lua.ToBoolean (2);
            lua.SetTop (0);
            self.SetVisible (visible);
            return 0;
        }
        private static int SetColor (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetColor() is not static."); }
            // The conversion reads from stack index 2, so it has to run while the arguments are
            // still in place.
            var color = NLuaHelper.UnityClasses.Convert.Color.Get (lua, 2);
            lua.SetTop (0);
            self.SetColor (color);
            return 0;
        }
        private static int SetAlpha (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetAlpha() is not static."); }
            // The double Lua number is narrowed to float; a missing argument gives 0.
            var alpha = (float) lua.ToNumber (2);
            lua.SetTop (0);
            self.SetAlpha (alpha);
            return 0;
        }
        private static int SetClipRect (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("SetClipRect() is not static."); }
            // Arguments 2 to 5 map in order to x, y, width and height; obj:SetClipRect(10, 20,
            // 100, 50) passes those four values as floats.
            var x = (float) lua.ToNumber (2);
            var y = (float) lua.ToNumber (3);
            var width = (float) lua.ToNumber (4);
            var height = (float) lua.ToNumber (5);
            lua.SetTop (0);
            self.SetClipRect (x, y, width, height);
            return 0;
        }
        private static int ResetClipRect (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("ResetClipRect() is not static."); }
            lua.SetTop (0);
            self.ResetClipRect ();
            return 0;
        }
        private static int Fade (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("Fade() is not static."); }
            // obj:Fade(0, 1, 0.5) passes fromAlpha 0, toAlpha 1 and time 0.5; any argument left
            // out becomes 0.
            var fromAlpha = (float) lua.ToNumber (2);
            var toAlpha = (float) lua.ToNumber (3);
            var time = (float) lua.ToNumber (4);
            lua.SetTop (0);
            self.Fade (fromAlpha, toAlpha, time);
            return 0;
        }
        private static int IsLoading (ILuaState lua) {
            var self = GetSelf (lua);
            if (self == null) { return lua.L_Error ("IsLoading() is not static."); }
            lua.SetTop (0);
            // The boolean is the only value left on the cleared stack and is what the return count
            // of 1 hands back.
            lua.PushBoolean (self.IsLoading ());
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
