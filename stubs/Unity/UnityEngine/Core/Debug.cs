// Stand-in for UnityEngine.Debug: messages go to the console and to Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object consoleLock = new object();

        public static void Log(object message) { Write(message, LogType.Log); }
        /// <summary>
        /// The context is ignored in this stub; in Unity it links the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            lock (consoleLock) Console.Error.WriteLine(condition + "\n" + exception.StackTrace);
            Application.RaiseLog(condition, exception.StackTrace ?? "", LogType.Exception);
        }

        /// <summary>Drawing is the renderer's: nothing is drawn.</summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (consoleLock)
            {
                if (type == LogType.Log) Console.WriteLine(text);
                else Console.Error.WriteLine(text);
            }
            if (Application.HasLogHandlers) Application.RaiseLog(text, new StackTrace(2, type != LogType.Log).ToString(), type);
        }
    }
}
