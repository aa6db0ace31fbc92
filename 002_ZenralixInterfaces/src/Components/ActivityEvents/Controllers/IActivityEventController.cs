/*
 * Controller contract for activity events: list them, fetch one by id, start a sync, and report
 * resource status through the inherited IControllerEventHandler events.
 */
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.ActivityEvents.Controllers
{
    public interface IActivityEventController : IControllerEventHandler
    {
        IList<ActivityEvent> GetActivityEvents();

        ActivityEvent GetActivityEventsBy(int id);

        void SyncActivityEvents();
    }
}
