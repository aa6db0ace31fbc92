/*
 * Plain data holder for one row of the event scheduler form table. It holds a heading, flags for
 * filled, photo, folder, video, mandatory and attach-button state, a value, options, a tag and a
 * field callback.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans;
using System;
using System.Collections.Generic;

namespace Zenralix.Implementations.Presenters.EventSchedulerFE.Standard.Beans {
    public class EventSchedulerFETableItem : IEventSchedulerFETableItem {

        /// <summary>
        /// Only Heading is set here; the other members, including the options list and callback,
        /// stay at their defaults until assigned.
        /// </summary>
        public EventSchedulerFETableItem(string name) {
            Heading = name;
        }

        public string Heading { get; set; }
        public bool IsFieldFilled { get; set; }
        public bool IsPhotoFilled { get; set; }
        public bool IsFolder { get; set; }
        public bool IsAttachVideo { get; set; }
        public bool IsMandatory { get; set; }
        public bool ShowAttachButtons { get; set; }
        public int Tag { get; set; }
        public string Value { get; set; }
        public EventSchedulerFETableItemType ItemType { get; set; }
        public Action<int, object> ActionOnField { get; set; }
        public IList<string> Options { get; set; }
    }
}
