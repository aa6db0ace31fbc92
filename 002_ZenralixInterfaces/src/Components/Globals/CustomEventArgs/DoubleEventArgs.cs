/*
 * Event payload carrying a single read-only double that is set once by the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    [ExcludeFromCodeCoverage]
    public class DoubleEventArgs : EventArgs
    {
        public double Value { get; }

        public DoubleEventArgs(double value)
        {
            Value = value;
        }
    }
}
