using CommunityToolkit.Maui;
using Streamline.Presentation.Services;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.DependencyInjection;

namespace Streamline;

/// <summary>
/// The app's start: builds the container that every page and view model reaches through
/// Container, then the MAUI app with the toolkit and the fonts the pages name.
/// </summary>
public static class MauiProgram
{
    public static IDependencyInjection Container { get; set; }

    public static MauiApp CreateMauiApp()
    {
        return CreateMauiApp(new DI.StreamlineBuilder().Build());
    }

    /// <summary>
    /// The start over a container that is already built (tests build theirs).
    /// </summary>
    public static MauiApp CreateMauiApp(IDependencyInjection container)
    {
        Container = container;
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                // The font files are not in the repository; the aliases are the names the pages use.
                fonts.AddFont("fa-solid-900.ttf", "FontAwesomeSolid");
                fonts.AddFont("fa-regular-400.ttf", "FontAwesomeRegular");
                fonts.AddFont("fa-brands-400.ttf", "FontAwesomeBrands");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("OpenSans-Bold.ttf", "bold");
            });

        LocalNotificationService.Initialize(Container);
        _ = FontAwesomeService.InitializeAsync(LoggerFactoryWrapper.GetLogger(typeof(FontAwesomeService)));
        return builder.Build();
    }
}
