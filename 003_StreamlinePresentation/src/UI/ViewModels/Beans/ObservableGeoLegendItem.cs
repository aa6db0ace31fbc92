using CommunityToolkit.Mvvm.ComponentModel;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

namespace Streamline.Presentation.UI.ViewModels.Beans;

/// <summary>
/// Client-side wrapper around a <see cref="GeoLegendItem"/> (e.g. a layers-menu filter entry) that
/// exposes its <c>Selected</c> state as a two-way bindable property. Call <see cref="SyncToBean"/>
/// when the view confirms its changes so the underlying bean reflects the user's selection.
/// </summary>
public partial class ObservableGeoLegendItem : ObservableObject
{
    private readonly GeoLegendItem _item;

    /// <summary>
    /// View edits live only here until SyncToBean writes them back. SyncFromBean discards unsaved
    /// edits by reading the bean again.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public ObservableGeoLegendItem(GeoLegendItem item)
    {
        _item = item;
        // Set through the field, so no change event fires during construction.
        _isSelected = item.Selected;
    }

    /// <summary>
    /// The underlying bean, used to pipe the edited values back.
    /// </summary>
    public GeoLegendItem Item => _item;

    public string Id => _item.Id;

    public string Name => _item.Name;

    public string Color => _item.Color;

    public string IconColor => _item.IconColor;

    public string MarkerColor => _item.MarkerColor;

    public string TextColor => _item.TextColor;

    public string BgColor => _item.BgColor;

    public string Icon => _item.Icon;

    public bool Hidden => _item.Hidden;

    /// <summary>
    /// Writes the selection state back to the underlying bean.
    /// </summary>
    public void SyncToBean() => _item.Selected = IsSelected;

    /// <summary>
    /// Refreshes the selection state from the underlying bean.
    /// </summary>
    public void SyncFromBean() => IsSelected = _item.Selected;
}
