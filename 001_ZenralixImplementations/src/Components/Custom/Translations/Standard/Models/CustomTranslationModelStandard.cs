using Zenralix.Interfaces.Components.Custom.Translations.Models;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Translations.Standard.Models;

/// <summary>
/// Replaces an object's translations together with their hash; the sync compares that hash with
/// the server's to skip unchanged objects.
/// </summary>
public class CustomTranslationModelStandard : ICustomTranslationModel
{
    private readonly ICustomTranslationDao _dao;

    public CustomTranslationModelStandard(ICustomTranslationDao dao)
    {
        _dao = dao;
    }

    /// <summary>
    /// The hash is written last, so an interrupted write is fetched again by the next sync.
    /// </summary>
    public void SetCustomTranslations(int coId, IList<CustomTranslation> translations, string hash)
    {
        _dao.RemoveAll(coId);
        foreach (var translation in translations ?? [])
        {
            _dao.Insert(coId, translation);
        }

        _dao.Insert(coId, hash);
    }

    /// <summary>
    /// Null when the object has no translation with this name or none for the language.
    /// </summary>
    public string GetFieldTranslationBy(int coId, string fieldName, string language)
    {
        var translation = _dao.Get(coId, fieldName);
        if (translation?.Value == null || language == null)
        {
            return null;
        }

        return translation.Value.TryGetValue(language, out var text) ? text : null;
    }

    public string GetHash(int coId)
    {
        return _dao.Get(coId) ?? string.Empty;
    }
}
