// Stand-in for the Unity engine: logging to standard output (and Application.logMessageReceived).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes each message to standard output, prefixed with its type unless it is a plain log, and
    /// passes it on to Application's log event.
    /// </summary>
    public static class Debug
    {
        private static readonly object writeLock = new object();

        private static void Write(LogType type, string message, string stackTrace, string consoleText = null)
        {
            string prefix = type == LogType.Log ? string.Empty : "[" + type + "] ";
            lock (writeLock)
            {
                Console.Out.WriteLine(prefix + (consoleText ?? message));
                Console.Out.Flush();
            }
            Application.RaiseLog(message, stackTrace ?? string.Empty, type);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace, exception.ToString());
        }
    }
}
