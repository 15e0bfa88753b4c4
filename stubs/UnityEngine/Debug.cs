// Stand-in for the Unity engine's Debug: messages go to the log file the host names (else stderr), never to
// the screen output. Errors and exceptions are also kept for tests to read.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>The log file; null writes to stderr.</summary>
        public static string LogPath { get; set; }
        /// <summary>A development build; the host sets it (the player's --debug-build).</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Write("Log", message);
        public static void LogFormat(string format, params object[] args) => Write("Log", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) { Write("Error", message); lock (EngineHost.Errors) EngineHost.Errors.Add(message?.ToString()); }
        public static void LogException(Exception exception) => LogError(exception);

        static void Write(string level, object message)
        {
            var line = $"[{Time.frameCount}] {level}: {message}";
            lock (typeof(Debug))
            {
                if (LogPath == null) Console.Error.WriteLine(line);
                else File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        }
    }
}
