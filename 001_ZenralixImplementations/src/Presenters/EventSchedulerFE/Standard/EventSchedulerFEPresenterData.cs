using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;

namespace Zenralix.Implementations.Presenters.EventSchedulerFE.Standard {
    /// <summary>
    /// The event whose report form is open and the fields on screen (the event's own, or those of
    /// the folder opened); the presenter and its operations share one instance.
    /// </summary>
    public class EventSchedulerFEPresenterData : IEventSchedulerFEPresenterData {

        private IList<FlexBase> _currentContent = new List<FlexBase>();

        public Event CurrentEvent { get; set; }

        /// <summary>
        /// Setting it raises ChangeCurrentContentEvent; null becomes an empty list.
        /// </summary>
        public IList<FlexBase> CurrentContent {
            get => _currentContent;
            set {
                _currentContent = value ?? new List<FlexBase>();
                ChangeCurrentContentEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public string CurrentContentTitle { get; set; }

        /// <summary>
        /// Events without a site carry -1 (or 0 when none was chosen).
        /// </summary>
        public bool IsSitePresent => CurrentEvent?.Site.id > 0;

        public event EventHandler ChangeCurrentContentEvent;
    }
}
