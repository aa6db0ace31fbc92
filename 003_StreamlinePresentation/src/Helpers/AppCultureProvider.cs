using System.Globalization;
using Streamline.Infrastructure.Providers;
using Zenralix.Interfaces.Components.CommonComponents;

namespace Streamline.Presentation.Helpers;

/// <summary>
/// The culture of the language the user chose in the settings, for dates and names of days.
/// </summary>
public static class AppCultureProvider
{
    /// <summary>
    /// The current culture when the app's container is not up yet.
    /// </summary>
    public static CultureInfo Current
    {
        get
        {
            var settings = MauiProgram.Container?.Get<ITranslationSettings>();
            return settings == null ? CultureInfo.CurrentCulture : L10NProvider.GetCultureInfo(settings.LanguageAcronym);
        }
    }
}
