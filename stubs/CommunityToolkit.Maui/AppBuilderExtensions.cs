// Stand-in for the toolkit's UseMauiCommunityToolkit: the toolkit registers platform handlers for
// its popup and behaviours there. Here popups are elements of the window and the behaviours work
// over MAUI Controls, so there is nothing to register and the builder is handed back as it is.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
