/*
 * Event payload carrying a single read-only bool that is set once by the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    [ExcludeFromCodeCoverage]
    public class BoolEventArgs : EventArgs
    {
        public bool State { get; }

        public BoolEventArgs(bool state)
        {
            State = state;
        }
    }
}
