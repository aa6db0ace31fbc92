/*
 * Event payload for a login state change: a States.Login value and an error message that stays
 * null unless the caller supplies one.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
    [ExcludeFromCodeCoverage]
    public class StatesLoginEventArgs : EventArgs
    {
        public States.Login Value { get; }

        public string ErrorMessage { get; }

        public StatesLoginEventArgs(States.Login value, string errorMessage = null)
        {
            Value = value;
            ErrorMessage = errorMessage;
        }
    }
}
