/*
 * Event payload for a process step: an immutable ProcessState plus an optional message and
 * percentage, all fixed by the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    [ExcludeFromCodeCoverage]
    public class ProcessEventArgs : EventArgs
    {
        public ProcessState State { get; }

        public string Message { get; }

        public int Percents { get; }

        /// <summary>
        /// A caller that passes only a state gets an empty Message and Percents of -1.
        /// </summary>
        public ProcessEventArgs(ProcessState state, string message = "", int percents = -1)
        {
            State = state;
            Message = message;
            Percents = percents;
        }
    }
}
