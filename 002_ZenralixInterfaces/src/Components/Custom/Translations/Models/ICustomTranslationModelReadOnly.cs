/*
 * Read-only lookups: a field's text by coId, name and language, and a coId's hash.
 */
namespace Zenralix.Interfaces.Components.Custom.Translations.Models
{
    public interface ICustomTranslationModelReadOnly
    {
        string GetFieldTranslationBy(int coId, string fieldName, string language);
        
        string GetHash(int coId);
    }
}
