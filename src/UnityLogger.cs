/*
 * Adapts the Microsoft.Extensions.Logging ILogger interface to Unity's Debug.unityLogger. Log
 * drops entries below the LogLevel threshold, or every entry when the threshold is None. It writes
 * the formatted message at the mapped Unity log type. For Error and Critical entries that carry an
 * exception, it also logs that exception and raises OnException. IsEnabled always returns true and
 * BeginScope returns null, so filtering happens only inside Log.
 */
using UnityEngine;
using Microsoft.Extensions.Logging;

namespace TELTALIA
{

    public class UnityLogger : Microsoft.Extensions.Logging.ILogger
    {
        public delegate void ExceptionRaised(System.Exception e);
        public event ExceptionRaised OnException;


        public LogLevel LogLevel { get; set; }

        /// <summary>
        /// Trace, Debug and Information collapse to Log. Error, Critical, None and unknown values
        /// all map to Exception.
        /// </summary>
        public static LogType ToUnityLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                case LogLevel.Information:
                    return LogType.Log;

                case LogLevel.Warning:
                    return LogType.Warning;

                case LogLevel.Error:
                    return LogType.Exception;

                case LogLevel.Critical:
                    return LogType.Exception;

                case LogLevel.None:
                default:
                    return LogType.Exception;
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception exception, System.Func<TState, System.Exception, string> formatter)
        {
            // Compares enum order. With the threshold at Warning, an Information entry is skipped
            // and an Error entry passes.
            if (LogLevel == LogLevel.None || logLevel < LogLevel)
                return;

            if (formatter != null)
                Debug.unityLogger.Log(ToUnityLogLevel(logLevel), formatter(state, null));

            if (exception != null)
            {
                if (logLevel == LogLevel.Error || logLevel == LogLevel.Critical)
                {
                    Debug.unityLogger.LogException(exception);
                    OnException?.Invoke(exception);
                }
            }
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public System.IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }
    }
}
