// Stand-in for the Unity engine API (not Unity itself): Debug and LogType, writing to the
// console (log and warning lines to standard output, errors and exceptions to standard error).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly ConsoleLogger _logger = new ConsoleLogger();

        /// <summary>The logger behind Debug (Log(LogType, object), LogException(Exception)).</summary>
        public static ConsoleLogger unityLogger => _logger;

        public static void Log(object message)
        {
            _logger.Log(LogType.Log, message);
        }

        public static void LogError(object message)
        {
            _logger.Log(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            _logger.LogException(exception);
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>The type of Debug.unityLogger: writes each message to the console.</summary>
    public sealed class ConsoleLogger
    {
        internal ConsoleLogger()
        {
        }

        public void Log(LogType logType, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            switch (logType)
            {
                case LogType.Log:
                    Console.Out.WriteLine(text);
                    break;
                case LogType.Warning:
                    Console.Out.WriteLine("Warning: " + text);
                    break;
                default:
                    Console.Error.WriteLine(logType + ": " + text);
                    break;
            }
        }

        public void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception == null ? "Exception: Null" : "Exception: " + exception);
        }
    }
}
