/*
 * Chooses between two externally set templates for each legend entry.
 */
using Microsoft.Maui.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls;

public class LegendItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate GroupTemplate { get; set; }
    public DataTemplate ItemTemplate { get; set; }

    /// <summary>
    /// Group entries get GroupTemplate; null or any other object falls back to ItemTemplate.
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
        item is ObservableGeoLegendGroup ? GroupTemplate : ItemTemplate;
}
