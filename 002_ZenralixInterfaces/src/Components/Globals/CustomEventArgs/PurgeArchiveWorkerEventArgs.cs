using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    #region Enums
    
    /// <summary>
    /// Error is -1 so that it sits apart from the ordered progress states Start, Process and
    /// Success.
    /// </summary>
    public enum ArchiveWorkerState
    {
        Error = -1,
        Start = 0,
        Process = 1,
        Success = 2,

        /// <summary>
        /// Older spellings: Failed is the error state; Preparing is the in-progress state that
        /// carries the percents while the downloaded archive is parsed.
        /// </summary>
        Failed = Error,
        Preparing = Process,
    }

    #endregion

    [ExcludeFromCodeCoverage]
    public class StateEventArgs : EventArgs
    {
        public ArchiveWorkerState Value { get; }

        public int Percents { get; }

        /// <summary>
        /// A percents value of -1 means no progress figure was supplied.
        /// </summary>
        public StateEventArgs(ArchiveWorkerState val, int percents = -1)
        {
            Value = val;
            Percents = percents;
        }
    }
}
