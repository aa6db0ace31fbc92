/*
 * Builds the group header label used as a data template. The label's text and visibility come from
 * the bound group, and a trigger gives it height and padding only when the group has a header.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Pages;

public partial class GridViewPage : ContentPage
{
    private sealed partial class GroupHeaderLabelTemplate
    {
        internal object LoadDataTemplate()
        {
            var headerLabel = new Label();
            headerLabel.SetBinding(Label.TextProperty, new Binding(nameof(Group.Header)));
            headerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Group.HasHeader)));
            // Starts collapsed so that a group without a header takes no vertical space; the
            // trigger below overrides this.
            headerLabel.HeightRequest = 0d;
            headerLabel.FontAttributes = FontAttributes.Bold;
            headerLabel.FontSize = 14d;
            // The first color applies under the light theme and the second under the dark theme.
            headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#6E6E6E"), Color.FromArgb("#919191"));
            headerLabel.BackgroundColor = Colors.Transparent;

            var hasHeaderTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(Group.HasHeader)),
                Value = "True"
            };
            // A shown header takes its height from the page's CardSpacing value.
            hasHeaderTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.HeightRequestProperty,
                Value = CardSpacing
            });
            hasHeaderTrigger.Setters.Add(new Setter
            {
                Property = Label.PaddingProperty,
                Value = new Thickness(16d, 0d, 16d, 0d)
            });
            // When HasHeader turns false, the setters revert to the local height of zero and no
            // padding.
            headerLabel.Triggers.Add(hasHeaderTrigger);

            return headerLabel;
        }
    }
}
