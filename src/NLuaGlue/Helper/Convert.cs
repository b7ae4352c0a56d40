/*
 * Converts Unity colours and vectors to and from Lua tables on an NLua stack. Get reads named
 * fields from a table at a stack index and leaves the stack as it was, while Push leaves a new
 * table on top.
 */
using NLua;

namespace NLuaHelper.UnityClasses
{
    /// <summary>
    /// Unity value types as Lua tables: a colour is {r=, g=, b=, a=} (a defaults to 1) and a
    /// vector is {x=, y=}.
    /// </summary>
    public static class Convert
    {
        public static class Color
        {
            public static UnityEngine.Color Get (ILuaState lua, int index) {
                if (!lua.IsTable (index)) {
                    // A non-table, nil included, gives white instead of an error; Vector2.Get
                    // likewise gives (0, 0).
                    return UnityEngine.Color.white;
                }
                float r = GetNumber (lua, index, "r", 0f);
                float g = GetNumber (lua, index, "g", 0f);
                float b = GetNumber (lua, index, "b", 0f);
                float a = GetNumber (lua, index, "a", 1f);
                return new UnityEngine.Color (r, g, b, a);
            }

            public static void Push (ILuaState lua, UnityEngine.Color color) {
                lua.NewTable ();
                SetNumber (lua, "r", color.r);
                SetNumber (lua, "g", color.g);
                SetNumber (lua, "b", color.b);
                SetNumber (lua, "a", color.a);
            }
        }

        public static class Vector2
        {
            public static UnityEngine.Vector2 Get (ILuaState lua, int index) {
                if (!lua.IsTable (index)) {
                    return UnityEngine.Vector2.zero;
                }
                return new UnityEngine.Vector2 (GetNumber (lua, index, "x", 0f), GetNumber (lua, index, "y", 0f));
            }

            public static void Push (ILuaState lua, UnityEngine.Vector2 vector) {
                lua.NewTable ();
                SetNumber (lua, "x", vector.x);
                SetNumber (lua, "y", vector.y);
            }
        }

        // A missing field (nil) gives the default.
        private static float GetNumber (ILuaState lua, int index, string key, float default_value) {
            // GetField pushes a value, which would shift a negative index off the table, so the
            // index is made absolute first: with a top of 3, -1 becomes 3.
            int table = index < 0 ? lua.GetTop () + index + 1 : index;
            lua.GetField (table, key);
            object value = lua.ToObject (-1);
            lua.Pop (1);
            // Only a value that comes back as a double counts; nil, strings and other types give
            // the default, so a missing a gives 1.
            return (value is double) ? (float)(double)value : default_value;
        }

        /// <summary>
        /// The target table must be on top: after the push, the number is at -1 and the table at
        /// -2, and SetField pops the number.
        /// </summary>
        private static void SetNumber (ILuaState lua, string key, float value) {
            lua.PushNumber (value);
            lua.SetField (-2, key);
        }
    }
}
