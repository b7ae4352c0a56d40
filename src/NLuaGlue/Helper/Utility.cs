using NLua;

namespace NLuaHelper
{
    /// <summary>
    /// Registers bound C# libraries in a Lua state and pushes C# objects as instances of them. An
    /// instance is a table holding the object under "_this" whose metatable is the library table,
    /// so method calls on it find the library's functions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Makes the library on top of the stack reachable under its dotted name as a global
        /// ("CSharp.AdvLuaController" becomes CSharp.AdvLuaController). The stack is left as it was.
        /// </summary>
        public static void RegisterLib (ILuaState lua, string lib_name) {
            int top = lua.GetTop ();
            string[] parts = lib_name.Split ('.');
            if (parts.Length == 1) {
                lua.PushValue (top);
                lua.SetGlobal (lib_name);
                return;
            }

            lua.GetGlobal (parts[0]);
            if (!lua.IsTable (-1)) {
                lua.Pop (1);
                lua.NewTable ();
                lua.PushValue (-1);
                lua.SetGlobal (parts[0]);
            }
            for (int i = 1; i < parts.Length - 1; ++i) {
                int parent = lua.GetTop ();
                lua.GetField (parent, parts[i]);
                if (!lua.IsTable (-1)) {
                    lua.Pop (1);
                    lua.NewTable ();
                    lua.PushValue (-1);
                    lua.SetField (parent, parts[i]);
                }
            }
            lua.PushValue (top);
            lua.SetField (-2, parts[parts.Length - 1]);
            lua.SetTop (top);
        }

        /// <summary>
        /// Keeps the library table on top of the stack under bind_name, for PushInstance. The stack
        /// is left as it was.
        /// </summary>
        public static void SetBindTable (ILuaState lua, string bind_name) {
            lua.PushValue (-1);
            lua.SetField (NLuaBinder.RegistryIndex, bind_name);
        }

        /// <summary>
        /// Pushes obj as an instance of the library kept under bind_name, or nil for null.
        /// </summary>
        public static void PushInstance (ILuaState lua, string bind_name, object obj) {
            if (obj == null) {
                lua.PushNil ();
                return;
            }
            lua.NewTable ();
            lua.PushObject (obj);
            lua.SetField (-2, "_this");
            lua.GetField (NLuaBinder.RegistryIndex, bind_name);
            lua.SetMetaTable (-2);
        }
    }
}
