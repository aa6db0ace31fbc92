/*
 * Flattens the items of every legend group, in group order, into one list and shows it as the
 * collection view's items.
 */
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans;

namespace Streamline.Presentation.UI.Controls;

public partial class LegendView : ContentView
{
    public LegendView()
    {
        InitializeComponent();
    }

    public void SetLegendGroups(IList<LegendGroup> legendGroups)
    {
        var items = legendGroups.SelectMany(g => g.Items).ToList();
        LegendCollectionView.ItemsSource = items;
    }
}
