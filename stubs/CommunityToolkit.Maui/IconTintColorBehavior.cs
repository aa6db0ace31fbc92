// Stand-in for CommunityToolkit.Maui.Behaviors.IconTintColorBehavior: the colour an image's icon
// is drawn in. The toolkit recolours the image's pixels on the platform; MAUI Controls draw no
// pixels here, so the behaviour holds the colour for the view it is attached to.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

public class IconTintColorBehavior : Behavior<View>
{
    public static readonly BindableProperty TintColorProperty =
        BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

    public Color TintColor
    {
        get => (Color)GetValue(TintColorProperty);
        set => SetValue(TintColorProperty, value);
    }
}
