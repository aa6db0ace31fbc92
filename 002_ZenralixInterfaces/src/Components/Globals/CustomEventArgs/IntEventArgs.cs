/*
 * Event payload carrying a single read-only int that is set once by the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    [ExcludeFromCodeCoverage]
    public class IntEventArgs : EventArgs
    {
        public int Value { get; }

        public IntEventArgs(int value)
        {
            Value = value;
        }
    }
}
