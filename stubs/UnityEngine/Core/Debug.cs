// Stand-in for UnityEngine.Debug: log lines go to standard output (errors and exceptions to standard
// error) and are kept by StandIn.Player for tests; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Fixed at true here; Unity answers false in a release player build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { StandIn.Player.WriteLog(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored; in the Unity editor it marks the object the message
        /// refers to.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { StandIn.Player.WriteLog(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { StandIn.Player.WriteLog(LogType.Error, message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { StandIn.Player.WriteLog(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                StandIn.Player.WriteLog(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                StandIn.Player.WriteLog(LogType.Assert, message);
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        /// <summary>
        /// Does nothing here; in Unity it pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
