/*
 * Event payload carrying one read-only string for a loading message, set once at construction.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    [ExcludeFromCodeCoverage]
    public class LoadingMessageEventArgs : EventArgs
    {
        public string Value { get; }

        public LoadingMessageEventArgs(string value)
        {
            Value = value;
        }
    }
}
