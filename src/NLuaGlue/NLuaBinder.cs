using NLua;
using UnityEngine;

/// <summary>
/// One Lua state and the libraries bound into it. A library is a class with LoadTo that
/// registers its functions in the state; Require loads one.
/// </summary>
public class NLuaBinder
{
    /// <summary>
    /// A C# library for Lua: LoadTo registers it in the given state.
    /// </summary>
    public interface BindInterface
    {
        void LoadTo (ILuaState lua);
    }

    /// <summary>
    /// Stack index of the Lua registry.
    /// </summary>
    public const int RegistryIndex = -1001000;

    private ILuaState state_;

    public ILuaState state { get { return state_; } }

    public NLuaBinder () {
        state_ = new LuaState ();
    }

    /// <summary>
    /// Loads the library T into the state; the stack is left as it was.
    /// </summary>
    public void Require<T> () where T : BindInterface, new () {
        int top = state_.GetTop ();
        new T ().LoadTo (state_);
        state_.SetTop (top);
    }

    /// <summary>
    /// Runs a script file; false (with the error logged) when it fails.
    /// </summary>
    public bool DoFile (string path) {
        int top = state_.GetTop ();
        bool ok = state_.DoFile (path);
        if (!ok) {
            Debug.LogError (string.Format ("Lua DoFile({0}) : {1}", path, state_.ToString (-1)));
        }
        state_.SetTop (top);
        return ok;
    }

    /// <summary>
    /// Puts package.path on the given folder so scripts can require files under it.
    /// </summary>
    public void SetPackagePath (string root) {
        int top = state_.GetTop ();
        state_.GetGlobal ("package");
        if (state_.IsTable (-1)) {
            state_.PushString (root.Replace ("\\", "/").TrimEnd ('/') + "/?.lua");
            state_.SetField (-2, "path");
        }
        state_.SetTop (top);
    }
}
