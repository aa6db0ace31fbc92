/*
 * Event arguments that carry one Statuses.ResourceAccess value. The value is set once in the
 * constructor and exposed read-only through Value.
 */
using System;

namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
    {
    /// <summary>
    /// Статус доступа к ресурсу.
    /// </summary>
    public class StatusesResourceAccessEventArgs:EventArgs
        {
        /// <summary>
        /// Статус.
        /// </summary>
        public Statuses.ResourceAccess Value { get; }
        #region Constructions

        public StatusesResourceAccessEventArgs(Statuses.ResourceAccess value)
            {
            Value = value;
            }
        #endregion Constructions
        }
    }
