using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Models;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Writers;

namespace Zenralix.Implementations.Components.Custom.Translations.Standard.Writers;

/// <summary>
/// Stores translations that arrive outside the controller, such as from the translations archive.
/// </summary>
public class CustomTranslationWriterStandard : ICustomTranslationWriter
{
    private readonly ICustomTranslationModel _model;

    public CustomTranslationWriterStandard(ICustomTranslationModel model)
    {
        _model = model;
    }

    /// <summary>
    /// json is an array of {name, value{language: text}}; null or empty clears the translations.
    /// </summary>
    public void SetCustomTranslations(int coId, string json, string hash)
    {
        var translations = string.IsNullOrEmpty(json)
            ? []
            : JsonConvert.DeserializeObject<List<CustomTranslationStandard>>(json) ?? [];
        _model.SetCustomTranslations(coId, translations.Cast<CustomTranslation>().ToList(), hash);
    }

    public void SetCustomTranslations(int coId, IList<CustomTranslation> translations, string hash)
    {
        _model.SetCustomTranslations(coId, translations, hash);
    }
}
