/*
 * Resolves display strings from two sources. Name-based lookups read the assembly's embedded
 * string resources in a culture derived from the configured language acronym. Id-and-name lookups
 * ask the translation controller for a per-field translation. Both fall back to the caller's
 * default message when nothing is found.
 */
using System.Globalization;
using System.Resources;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;

namespace Streamline.Infrastructure.Providers;

public class L10NProvider : IL10NProvider
{
    private const string ResourceBaseName = "Streamline.Resources.Strings.Strings";
    private readonly ITranslationSettings _translationSettings;
    private readonly ICustomTranslationController _translationController;
    private readonly ResourceManager? _resourceManager;

    public L10NProvider(ITranslationSettings translationSettings, ICustomTranslationController translationController)
    {
        this._translationSettings = translationSettings;
        this._translationController = translationController;
        // If creating the manager throws, it stays null and name-based lookups return the default
        // message instead of failing.
        try
        {
            this._resourceManager = new ResourceManager(ResourceBaseName, typeof(L10NProvider).Assembly);
        }
        catch
        {
            this._resourceManager = null;
        }
    }

    public object? Context { get; set; }

    public string GetStringFor(int id, string defaultMessage)
    {
        return defaultMessage;
    }

    public string GetStringFor(string name, string defaultMessage)
    {
        if (this._resourceManager == null)
        {
            return defaultMessage;
        }

        try
        {
            // The culture is recomputed from the current settings on each call, so a language
            // change applies without recreating the provider. A missing key returns null, which
            // yields the default message.
            var culture = GetCultureInfo(this._translationSettings.LanguageAcronym);
            return this._resourceManager.GetString(name, culture) ?? defaultMessage;
        }
        catch
        {
            return defaultMessage;
        }
    }

    public string GetStringFor(int coId, string name, string defaultMessage)
    {
        return GetStringFor(coId, name, this._translationSettings.LanguageAcronym, defaultMessage);
    }

    public string GetStringFor(int coId, string name, string locale, string defaultMessage)
    {
        string? translation = this._translationController.GetFieldTranslationBy(coId, name, locale);
        // A null or empty translation counts as missing.
        if (!string.IsNullOrEmpty(translation))
        {
            return translation;
        }

        return defaultMessage;
    }

    public string GetLocaleNameByLanguage(string language)
    {
        // Accepts either the native or the English display name of the language, and maps anything
        // unrecognized to "en".
        string localeName = language switch
        {
            "Русский" or "Russian" => "ru",
            "Українська" or "Ukrainian" => "ua",
            "Myanmar" or "မြန်မာ" => "mm",
            "ไทย" or "Thai" => "th",
            _ => "en",
        };

        return localeName;
    }

    internal static CultureInfo GetCultureInfo(string languageAcronym)
    {
        // Normalizes the acronym spellings to .NET culture names: "ua" and "uk_UA" both become
        // "uk", and "mm" becomes "my". Unknown acronyms fall back to "en".
        string cultureCode = languageAcronym switch
        {
            "ua" or "uk" or "uk_UA" => "uk",
            "ru" or "ru_RU" => "ru",
            "th" or "th_TH" => "th",
            "mm" or "my" or "my_MM" => "my",
            _ => "en"
        };

        // If the runtime cannot create the culture, the invariant culture is used instead.
        try
        {
            return new CultureInfo(cultureCode);
        }
        catch
        {
            return CultureInfo.InvariantCulture;
        }
    }
}
