/*
 * Event arguments that carry one Statuses.NetOperation value. The value is set once in the
 * constructor and exposed read-only through Value.
 */
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
    {
    /// <summary>
    /// Статус сетевой операции.
    /// </summary>
    public class StatusesNetOperationEventArgs:EventArgs
        {
        /// <summary>
        /// Статус.
        /// </summary>
        public Statuses.NetOperation Value { get; }
        #region Constructions

        public StatusesNetOperationEventArgs(Statuses.NetOperation value)
            {
            Value = value;
            }
        #endregion Constructions
        }
    }
