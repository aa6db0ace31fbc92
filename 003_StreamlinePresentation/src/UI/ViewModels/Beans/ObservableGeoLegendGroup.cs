using System.Collections.ObjectModel;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Presentation.UI.ViewModels.Beans;

/// <summary>
/// Client-side wrapper used inside <see cref="ObservableGeoLegendSection"/> to hold a named collection
/// of layer items, all of which share the same group header label.
/// </summary>
public class ObservableGeoLegendGroup : ObservableGeoLegendItem
{
    private readonly GeoLegendGroup _group;

    /// <summary>
    /// Items are wrapped once here, so items added to the bean later do not appear.
    /// </summary>
    public ObservableGeoLegendGroup(GeoLegendGroup group) : base(group)
    {
        _group = group;
        Items = new ObservableCollection<ObservableGeoLegendItem>();
        foreach (var item in group.Items)
        {
            Items.Add(new ObservableGeoLegendItem(item));
        }
    }

    /// <summary>
    /// The group header label.
    /// </summary>
    public string Section => _group.Section;

    /// <summary>
    /// The wrapped layer items of the group.
    /// </summary>
    public ObservableCollection<ObservableGeoLegendItem> Items { get; }

    /// <summary>
    /// Hides the base method with new rather than overriding it. A call through an
    /// ObservableGeoLegendItem reference runs only the base version and skips Items.
    /// </summary>
    public new void SyncToBean()
    {
        base.SyncToBean();
        foreach (var item in Items)
        {
            item.SyncToBean();
        }
    }

    public new void SyncFromBean()
    {
        base.SyncFromBean();
        foreach (var item in Items)
        {
            item.SyncFromBean();
        }
    }
}
