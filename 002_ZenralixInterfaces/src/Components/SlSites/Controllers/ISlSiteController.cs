/*
 * Controller view of SlSite records: the full list, a lookup by id and a sync call.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.SlSites.Models;

namespace Zenralix.Interfaces.Components.SlSites.Controllers;

public interface ISlSiteController : IControllerEventHandler
{
    IList<SlSite> GetSlSites();
    SlSite GetSlSiteBy(int id);

    void SyncSlSites();
}
