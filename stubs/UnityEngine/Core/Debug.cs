// Stand-in for the Unity engine: UnityEngine.Debug (writes to the console; drawing is a no-op) and the engine's exceptions.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Writes log lines to the console (errors and warnings to stderr).</summary>
    internal static class ConsoleLog
    {
        internal static void Write(LogType type, object message)
        {
            var w = type == LogType.Log ? Console.Out : Console.Error;
            w.WriteLine(type == LogType.Log ? $"{message}" : $"[{type}] {message}");
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This stub always gives true, unlike Unity, which gives true only in the editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => ConsoleLog.Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored by every overload here, while Unity uses it to select and
        /// highlight that object from the console entry.
        /// </summary>
        public static void Log(object message, Object context) => ConsoleLog.Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => ConsoleLog.Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => ConsoleLog.Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => ConsoleLog.Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => ConsoleLog.Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => ConsoleLog.Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => ConsoleLog.Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => ConsoleLog.Write(LogType.Error, message);
        public static void LogError(object message, Object context) => ConsoleLog.Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => ConsoleLog.Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => ConsoleLog.Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => ConsoleLog.Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => ConsoleLog.Write(LogType.Exception, exception);
        public static void LogAssertion(object message) => ConsoleLog.Write(LogType.Assert, message);
        public static void Assert(bool condition) { if (!condition) ConsoleLog.Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) ConsoleLog.Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) ConsoleLog.Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) ConsoleLog.Write(LogType.Assert, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) ConsoleLog.Write(LogType.Assert, string.Format(format, args)); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// This stub's empty body does nothing, unlike Unity, which pauses the editor when this is
        /// called.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
    public class MissingReferenceException : Exception { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }
    public class MissingComponentException : Exception { public MissingComponentException() { } public MissingComponentException(string message) : base(message) { } }
    public class UnassignedReferenceException : Exception { public UnassignedReferenceException() { } public UnassignedReferenceException(string message) : base(message) { } }
}
