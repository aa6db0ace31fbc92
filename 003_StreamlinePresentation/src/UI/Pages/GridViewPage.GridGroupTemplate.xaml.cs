/*
 * Builds the item template for grid groups: each item gets its own vertical stack showing the
 * group's name and count text, and tapping the stack runs that group's own command.
 */
namespace Streamline.Presentation.UI.Pages;

using Microsoft.Maui.Controls;
using Streamline.Application.Models.Navigation;
using Streamline.Application.UseCases.Tenants;
using Streamline.Application.UseCases.Tenants.DTOs;
using Streamline.Presentation.UI.Converters;
using Streamline.Presentation.UI.Services.Navigation;
using Streamline.Presentation.UI.ViewModels.Beans;
using Streamline.Presentation.UI.ViewModels.Mappers;
using Streamline.Presentation.UI.ViewModels.Pages;

public partial class GridViewPage : ContentPage
{
    private static DataTemplate CreateGridGroupTemplate()
    {
        // The factory runs once for each item displayed, so items never share controls, and every
        // binding resolves against that item's BindingContext.
        return new DataTemplate(() =>
        {
            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, nameof(GridGroupModel.Name));

            var countLabel = new Label();
            countLabel.SetBinding(Label.TextProperty, nameof(GridGroupModel.CountText));

            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(GridGroupModel.TapCommand));

            var layout = new VerticalStackLayout
            {
                Children = { nameLabel, countLabel }
            };
            // The gesture sits on the layout rather than on one label, so a tap anywhere in the
            // stack fires it.
            layout.GestureRecognizers.Add(tapGesture);

            return layout;
        });
    }
}
