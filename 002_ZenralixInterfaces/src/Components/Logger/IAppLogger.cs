/*
 * Logging contract with a pair of methods for each level from Trace to Fatal. One overload of each
 * pair takes format arguments and the other takes an optional exception. IsEnabled lets callers
 * test a level first.
 */
using System;

namespace Zenralix.Interfaces.Components.Logger
{
    public interface IAppLogger
    {
        void Debug(string message, params object[] ps);

        void Debug(string message, Exception ex = null);

        void Error(string message, params object[] ps);

        void Error(string message, Exception ex = null);

        void Fatal(string message, params object[] ps);

        void Fatal(string message, Exception ex = null);

        void Info(string message, Exception ex = null);

        void Info(string message, params object[] ps);

        bool IsEnabled(AppLogLevel level);

        /// <summary>
        /// These are the level-driven forms of the per-level methods, for callers that pick the
        /// level at run time. Unlike the per-level methods, the exception overload here has no
        /// default and must be passed.
        /// </summary>
        void Log(AppLogLevel logLevel, string message, params object[] ps);

        void Log(AppLogLevel logLevel, string message, Exception ex);

        void Trace(string message, params object[] ps);

        void Trace(string message, Exception ex = null);

        void Warn(string message, Exception ex = null);

        void Warn(string message, params object[] ps);
    }
}
