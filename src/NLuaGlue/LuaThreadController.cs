using System.Collections;
using System.IO;
using NLua;
using UnityEngine;

/// <summary>
/// Runs Lua scripts as threads (coroutines) that advance once per frame, so a script can wait
/// with coroutine.yield() while the game goes on. Start makes the state, loads the libraries
/// (UnityClassesToLoad) and the root script (InitLua); DoPlayThreadFromString then plays a script
/// and OnEndThread follows when it has finished.
/// </summary>
public class LuaThreadController : MonoBehaviour
{
    // Steps a coroutine for C#: resume returns ok and whether it has finished, or false and the
    // error message.
    const string kThreadDriverChunk =
        "local create, resume, status = coroutine.create, coroutine.resume, coroutine.status\n" +
        "local driver = {}\n" +
        "function driver.create(fn) return create(fn) end\n" +
        "function driver.resume(co, ...)\n" +
        "    local ok, err = resume(co, ...)\n" +
        "    if not ok then return false, tostring(err) end\n" +
        "    return true, status(co) == 'dead'\n" +
        "end\n" +
        "return driver\n";
    const string kThreadDriverKey = "LuaThreadController.driver";
    const string kThreadKeyFormat = "LuaThreadController.thread.{0}";

    /// <summary>
    /// Folder under the install path that holds the scripts.
    /// </summary>
    [SerializeField]
    protected string lua_root_path_ = "lua";

    /// <summary>
    /// Root script loaded by InitLua, relative to lua_root_path_.
    /// </summary>
    [SerializeField]
    protected string root_lua_file_ = string.Empty;

    private NLuaBinder lua_ = null;
    private bool is_complete_lua_root_ = false;
    private int playing_count_ = 0;
    private int thread_serial_ = 0;

    protected NLuaBinder lua { get { return lua_; } }

    /// <summary>
    /// The state is made and the root script has been loaded.
    /// </summary>
    public bool is_complete_lua_root { get { return is_complete_lua_root_; } }

    public bool is_completed { get { return is_complete_lua_root_; } }

    /// <summary>
    /// A script thread is running.
    /// </summary>
    public bool is_playing { get { return playing_count_ > 0; } }

    protected virtual void Start () {
        lua_ = new NLuaBinder ();
        lua_.SetPackagePath (ConvFileName (string.Empty));
        LoadThreadDriver ();
        UnityClassesToLoad ();
        InitLua (root_lua_file_);
        is_complete_lua_root_ = true;
    }

    /// <summary>
    /// Loads the C# libraries scripts use. The base registers the (empty) metatable every bound
    /// library shares.
    /// </summary>
    protected virtual void UnityClassesToLoad () {
        ILuaState state = lua_.state;
        state.NewTable ();
        state.SetField (NLuaBinder.RegistryIndex, "BindClassDefaultMetaTable");
    }

    /// <summary>
    /// Loads the root script, when one is set.
    /// </summary>
    protected virtual void InitLua (string lua_path) {
        if (!string.IsNullOrEmpty (lua_path)) {
            lua_.DoFile (ConvFileName (lua_path));
        }
    }

    /// <summary>
    /// Called when a script thread has finished, with or without an error.
    /// </summary>
    protected virtual void OnEndThread () {
    }

    /// <summary>
    /// Full path of a script below the script folder.
    /// </summary>
    protected string ConvFileName (string lua_path) {
        string root = Path.Combine (CRI.BindModule.installTargetPath, lua_root_path_);
        return Path.Combine (root, lua_path).Replace ("\\", "/");
    }

    /// <summary>
    /// Plays the script text as a thread; arguments reach the chunk as "...".
    /// </summary>
    protected void DoPlayThreadFromString (string path, string text, params object[] arguments) {
        ILuaState state = lua_.state;
        int top = state.GetTop ();
        if (!state.L_LoadBuffer (text, "@" + path)) {
            Debug.LogError (string.Format ("Lua load({0}) : {1}", path, state.ToString (-1)));
            state.SetTop (top);
            return;
        }
        StartThread (top, arguments);
    }

    /// <summary>
    /// Plays the global function of that name as a thread; nothing happens when there is none.
    /// </summary>
    public void CallFunction (string function_name, params object[] arguments) {
        ILuaState state = lua_.state;
        int top = state.GetTop ();
        state.GetGlobal (function_name);
        if (!state.IsFunction (-1)) {
            Debug.LogWarning (string.Format ("Lua function {0} is not found.", function_name));
            state.SetTop (top);
            return;
        }
        StartThread (top, arguments);
    }

    // The function to run is on top of the stack; it becomes a coroutine kept in the registry
    // until it ends.
    private void StartThread (int top, object[] arguments) {
        ILuaState state = lua_.state;
        string key = string.Format (kThreadKeyFormat, ++thread_serial_);
        state.GetField (NLuaBinder.RegistryIndex, kThreadDriverKey);
        state.GetField (-1, "create");
        state.PushValue (-3);
        if (!state.PCall (1, 1)) {
            Debug.LogError ("Lua thread : " + state.ToString (-1));
            state.SetTop (top);
            return;
        }
        state.SetField (NLuaBinder.RegistryIndex, key);
        state.SetTop (top);

        playing_count_++;
        StartCoroutine (RunThread (key, arguments));
    }

    private IEnumerator RunThread (string key, object[] arguments) {
        ILuaState state = lua_.state;
        bool first = true;
        while (true) {
            int top = state.GetTop ();
            state.GetField (NLuaBinder.RegistryIndex, kThreadDriverKey);
            state.GetField (-1, "resume");
            state.GetField (NLuaBinder.RegistryIndex, key);
            int count = 1;
            if (first && arguments != null) {
                foreach (object argument in arguments) {
                    PushArgument (state, argument);
                }
                count += arguments.Length;
            }
            first = false;

            bool finished = true;
            if (!state.PCall (count, 2)) {
                Debug.LogError ("Lua thread : " + state.ToString (-1));
            } else if (!state.ToBoolean (-2)) {
                Debug.LogError ("Lua thread : " + state.ToString (-1));
            } else {
                finished = state.ToBoolean (-1);
            }
            state.SetTop (top);
            if (finished) {
                break;
            }
            yield return null;
        }

        state.PushNil ();
        state.SetField (NLuaBinder.RegistryIndex, key);
        playing_count_--;
        OnEndThread ();
    }

    private void LoadThreadDriver () {
        ILuaState state = lua_.state;
        int top = state.GetTop ();
        if (state.L_LoadBuffer (kThreadDriverChunk, "=LuaThreadController") && state.PCall (0, 1)) {
            state.SetField (NLuaBinder.RegistryIndex, kThreadDriverKey);
        } else {
            Debug.LogError ("Lua thread driver : " + state.ToString (-1));
        }
        state.SetTop (top);
    }

    private static void PushArgument (ILuaState state, object argument) {
        if (argument == null) {
            state.PushNil ();
        } else if (argument is bool) {
            state.PushBoolean ((bool)argument);
        } else if (argument is int || argument is long || argument is short) {
            state.PushInteger (System.Convert.ToInt64 (argument));
        } else if (argument is float || argument is double) {
            state.PushNumber (System.Convert.ToDouble (argument));
        } else if (argument is string) {
            state.PushString ((string)argument);
        } else {
            state.PushObject (argument);
        }
    }
}
