using System.Collections.ObjectModel;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Presentation.UI.ViewModels.Beans;

/// <summary>
/// Client-side wrapper around a <see cref="GeoLegendSection"/> that collects its members into a
/// single <c>Groups</c> collection, each of which may itself be an
/// <see cref="ObservableGeoLegendGroup"/> with its own <c>Items</c>.
/// </summary>
public class ObservableGeoLegendSection : ObservableGeoLegendItem
{
    private readonly GeoLegendSection _section;

    public ObservableGeoLegendSection(GeoLegendSection section) : base(section)
    {
        _section = section;
        Groups = new ObservableCollection<ObservableGeoLegendItem>();
        // Group beans get the group wrapper so their Items exist; other members become plain
        // items.
        foreach (var item in section.Groups)
        {
            if (item is GeoLegendGroup group)
            {
                Groups.Add(new ObservableGeoLegendGroup(group));
            }
            else
            {
                Groups.Add(new ObservableGeoLegendItem(item));
            }
        }
    }

    /// <summary>
    /// The displayed members of this section.
    /// </summary>
    public ObservableCollection<ObservableGeoLegendItem> Groups { get; }

    public new void SyncToBean()
    {
        base.SyncToBean();
        // The type check is needed because SyncToBean is hidden with new, not virtual. Calling it
        // through the base-typed item would leave a group's Items unsynced.
        foreach (var item in Groups)
        {
            // Groups carry their own leaf Items which must be propagated too
            if (item is ObservableGeoLegendGroup g)
            {
                g.SyncToBean();
            }
            else
            {
                item.SyncToBean();
            }
        }
    }

    public new void SyncFromBean()
    {
        base.SyncFromBean();
        foreach (var item in Groups)
        {
            // Same dispatch as SyncToBean, so a group's Items are refreshed as well.
            if (item is ObservableGeoLegendGroup g)
            {
                g.SyncFromBean();
            }
            else
            {
                item.SyncFromBean();
            }
        }
    }
}
