/*
 * Logging and assertion helpers. Every Log overload forwards to the static Logger, which discards
 * everything until it is replaced, and the string overloads stamp messages with SerialTime.Now.
 * The assertions log an error and then throw.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CalveVan
{
    public static class Utils
    {
        public static ILogger Logger = new EmptyLogger();

        // Warning logging assumes called from a bridge thread!
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Log(string msg, LogLevel logLevel = LogLevel.Info)
        {
            var now = SerialTime.Now;
            Logger.log(msg, now, LoggerContext.CurrentControllerContext, logLevel);
        }

        /// <summary>
        /// Uses the given controller instead of the thread's LoggerContext value.
        /// </summary>
        public static void Log(string msg, SerialController context, LogLevel logLevel)
        {
            var now = SerialTime.Now;
            Logger.log(msg, now, context, logLevel);

        }
        public static void Log(LogMessage logMessage)
        {
            Logger.log(logMessage);
        }

        /// <summary>
        /// The failure is logged before the throw, so it reaches the log even if the exception is
        /// caught.
        /// </summary>
        public static void AssertThat(bool assertion, string message = "")
        {
            if (!assertion)
            {
                Log("ASSERTION FAILED: " + message, LogLevel.Error);
                throw new Exception("Assertion failed: " + message);
            }
        }

        public static void AssertNotNull(System.Object obj)
        {
            if (obj == null)
            {
                Log("ASSERTION FAILED: Cannot be null", LogLevel.Error);
                throw new Exception("Cannot be null");
            }
        }

        private class EmptyLogger : ILogger
        {
            public void log(string msg, long timeMs, SerialController context, LogLevel logLevel)
            {
            }

            public void log(LogMessage msg)
            {
            }
        }
    }
}
