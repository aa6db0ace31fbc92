/*
 * Exception that carries a ResourceOperationResult, takes that result's ErrorMessage as its own
 * message and can wrap an inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Globals.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class ResourceOperationResultException : Exception
    {
        public ResourceOperationResult Value { get; }

        /// <summary>
        /// Leaves Value unset, and the message is the runtime default.
        /// </summary>
        public ResourceOperationResultException()
        {
        }

        public ResourceOperationResultException(
            ResourceOperationResult value)
            : base(value.ErrorMessage)
        {
            Value = value;
        }

        /// <summary>
        /// Keeps inner as InnerException, so the underlying failure stays reachable.
        /// </summary>
        public ResourceOperationResultException(
            ResourceOperationResult value,
            Exception inner)
            : base(value.ErrorMessage, inner)
        {
            Value = value;
        }
    }
}
