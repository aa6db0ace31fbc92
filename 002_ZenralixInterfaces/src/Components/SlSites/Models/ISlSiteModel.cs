/*
 * SlSite model with a nullable hash, the site list, a setter that replaces the list, and lookup by
 * site id.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.SlSites.Models;

public interface ISlSiteModel
{
    string? Hash { get; set; }

    IList<SlSite> GetSlSites();

    void SetSlSites(IList<SlSite> slSite);

    SlSite GetSlSiteBy(int siteId);
}
