using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls;

/// <summary>
/// The map's legend over a <see cref="LegendViewModel"/>: its sections, groups and items, each with
/// a check that a tap on its row switches, shown while the legend is open.
/// </summary>
public partial class MapLegendPanel : ContentView
{
    public MapLegendPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The row's entry changes its own state; the legend then carries it to the entries under it
    /// and above it and to the map.
    /// </summary>
    private void OnRowTapped(object sender, TappedEventArgs e)
    {
        if (sender is not BindableObject { BindingContext: ObservableGeoLegendItem item } || BindingContext is not LegendViewModel legend)
            return;

        item.IsSelected = !item.IsSelected;
        if (item is ObservableGeoLegendSection section)
            legend.OnSectionToggled(section);
        else
            legend.OnItemToggled(item);
    }
}
