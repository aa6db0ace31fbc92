/*
 * Returns the USchedulerItem list for one coId and view between startDate and endDate, wrapped in
 * a ResourceOperationResult.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.USchedulers.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.USchedulers.Controllers
{
    public interface ICustomUSchedulerController : IControllerEventHandler
    {
        ResourceOperationResult<IList<USchedulerItem>> GetUSchedulerItems(int coId, int viewId, DateTime startDate, DateTime endDate);
    }
}
