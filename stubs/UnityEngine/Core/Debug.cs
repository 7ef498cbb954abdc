// Stand-in for UnityEngine.Debug: log lines go to standard output.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Logging to standard output; a test may listen to Logged.
    /// </summary>
    public static class Debug
    {
        /// <summary>Every line logged, with its kind ("Log", "Warning", "Error", "Exception").</summary>
        public static event Action<string, string> Logged;

        /// <summary>When false, lines are not written to standard output (Logged still hears them).</summary>
        public static bool WriteToConsole = true;

        /// <summary>A debug build when the setting UNITY_DEBUG_BUILD is 1.</summary>
        public static bool isDebugBuild
        {
            get { return Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") == "1"; }
        }

        public static void Log(object message)
        {
            Write("Log", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("Log", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write("Error", message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error", string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write("Exception", exception);
        }

        private static void Write(string kind, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (WriteToConsole)
            {
                Console.WriteLine(kind == "Log" ? text : "[" + kind + "] " + text);
            }

            Logged?.Invoke(kind, text);
        }
    }
}
