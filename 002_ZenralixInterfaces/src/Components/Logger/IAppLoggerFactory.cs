/*
 * Hands out loggers for a type, given either generically or as a Type, and exposes the current log
 * file's name and extension, plus a way to copy that file.
 */
using System;

namespace Zenralix.Interfaces.Components.Logger
{
    public interface IAppLoggerFactory
    {
        string CurrentLogFileName { get; }

        string LogFileExtension { get; }

        IAppLogger GetLogger<T>();

        IAppLogger GetLogger(Type type);
        void CopyLogFileTo(string destination);
    }
}
