using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Beans.FlexObjects.AttributeTypes;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;

namespace Zenralix.Interfaces.Components.Events.Controllers
{
    /// <summary>
    /// Field events (visits): today's schedule, the backlog bucket, new events and their reports.
    /// </summary>
    public interface IEventController : IControllerEventHandler
    {
        IList<Event> GetEventsToday();

        IList<Event> GetEventsBucket();

        /// <summary>
        /// Fetches today's events from the server and returns the status of the fetch.
        /// </summary>
        ResourceAccess SyncEventsTodaySync();

        void SyncEventsBucket(EventOptions.SyncMode mode);

        /// <summary>
        /// Moves an event from the bucket into today's schedule.
        /// </summary>
        void DoItNowSync(Event entry);

        ResourceOperationResult CreateEventSync(EventTemplate template);

        ResourceOperationResult CreateReportSync(Event entry);

        void SetLocationAttribute(int eventId, LocationPoint completeEventFillPoint, WrongLocationAttribute wrongLocation);

        bool CanRemoveEvent(Event entry);

        ResourceOperationResult RemoveEventSync(Event entry);
    }
}
