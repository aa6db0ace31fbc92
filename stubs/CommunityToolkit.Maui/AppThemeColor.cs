// Stand-in for CommunityToolkit.Maui.AppThemeColor: a colour for the light and one for the dark
// app theme, handed to a view as MAUI's own AppThemeBinding, which follows the theme. MAUI keeps
// that binding class internal (the toolkit reaches it as a friend assembly), so it is made here
// through reflection.
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui;

public class AppThemeColor
{
    private static readonly Type AppThemeBindingType =
        typeof(BindingBase).Assembly.GetType("Microsoft.Maui.Controls.AppThemeBinding", throwOnError: true);

    public Color Light { get; set; }

    public Color Dark { get; set; }

    public BindingBase GetBinding()
    {
        var binding = (BindingBase)Activator.CreateInstance(AppThemeBindingType, nonPublic: true);
        Set(binding, nameof(Light), Light);
        Set(binding, nameof(Dark), Dark);
        return binding;
    }

    private static void Set(BindingBase binding, string theme, Color color) =>
        AppThemeBindingType.GetProperty(theme, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
            .SetValue(binding, color);
}
