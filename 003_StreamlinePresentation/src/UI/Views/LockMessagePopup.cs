using CommunityToolkit.Maui.Views;

namespace Streamline.Presentation.UI.Views;

/// <summary>
/// A message that blocks the app until whoever showed it hides it; the user cannot dismiss it. It
/// may offer one button, which runs its action and leaves the popup up.
/// </summary>
public class LockMessagePopup : Popup
{
    public LockMessagePopup(string message) : this(message, null, null)
    {
    }

    public LockMessagePopup(string message, string? actionTitle, Action? action)
    {
        Color = Colors.Transparent;
        CanBeDismissedByTappingOutsideOfPopup = false;

        var layout = new VerticalStackLayout { Spacing = 16 };
        layout.Children.Add(new Label
        {
            Text = message,
            FontSize = 16,
            TextColor = Colors.Black,
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap
        });

        if (!string.IsNullOrEmpty(actionTitle) && action != null)
        {
            var button = new Button { Text = actionTitle, CornerRadius = 8, HeightRequest = 44 };
            button.Clicked += (_, _) => action();
            layout.Children.Add(button);
        }

        Content = new Border
        {
            BackgroundColor = Colors.White,
            Stroke = Colors.Transparent,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
            Padding = 20,
            WidthRequest = 280,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Content = layout
        };
    }
}
