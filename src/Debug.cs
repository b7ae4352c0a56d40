/*
 * Defines a static Debug class in the global namespace with the same members as UnityEngine.Debug,
 * all with empty bodies. C# finds types in the global namespace before types brought in by using
 * directives, so the Debug calls in this program's files resolve here and do nothing. Their
 * arguments are still evaluated, so string building in log calls still runs.
 */
using UnityEngine;

public static class Debug
{
    /// <summary>
    /// Plain fields that nothing in this class reads or sets.
    /// </summary>
    public static bool developerConsoleVisible;
    public static bool isDebugBuild;
    public static bool _OverloadedInUnityHacks = true;
    public static void Break() { }
    public static void DebugBreak() { }
    public static void ClearDeveloperConsole() { }
    public static void DrawLine(Vector3 s, Vector3 e) { }
    public static void DrawLine(Vector3 s, Vector3 e, Color c) { }
    public static void DrawLine(Vector3 s, Vector3 e, Color c, float duration) { }
    public static void DrawLine(Vector3 s, Vector3 e, Color c, float duration, bool depth) { }
    public static void DrawRay(Vector3 s, Vector3 e) { }
    public static void DrawRay(Vector3 s, Vector3 e, Color c) { }
    public static void DrawRay(Vector3 s, Vector3 e, Color c, float duration) { }
    public static void DrawRay(Vector3 s, Vector3 e, Color c, float duration, bool depth) { }
    public static void WriteLine(string message){}
    public static void Log(object message) { }
    /// <summary>
    /// Here Object resolves to UnityEngine.Object through the using directive.
    /// </summary>
    public static void Log(object message, Object context) { }
    public static void LogFormat(string format, params object[] args) { }
    public static void LogFormat(Object context, string format, params object[] args) { }
    public static void LogError(object message) { }
    public static void LogError(object message, Object context) { }
    public static void LogErrorFormat(string format, params object[] args) { }
    public static void LogErrorFormat(Object context, string format, params object[] args) { }
    public static void LogWarning(object message) { }
    public static void LogWarning(object message, Object context) { }
    public static void LogWarningFormat(string format, params object[] args) { }
    public static void LogWarningFormat(Object context, string format, params object[] args) { }
    /// <summary>
    /// Exceptions passed here are dropped, so catch blocks that only call LogException carry on
    /// without any output.
    /// </summary>
    public static void LogException(System.Exception e) { }
    public static void LogException(System.Exception e, Object context) { }
    /// <summary>
    /// The condition is never checked, so a false assertion does not stop anything.
    /// </summary>
    public static void Assert(bool condition) { }
    public static void Assert(bool condition, string message) { }
    public static void Assert(bool condition, string format, params object[] args) { }
}
