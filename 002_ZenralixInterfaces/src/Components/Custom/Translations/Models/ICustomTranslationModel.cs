/*
 * Writable translation model: SetCustomTranslations stores a coId's translation list together with
 * its hash.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models
{
    public interface ICustomTranslationModel : ICustomTranslationModelReadOnly
    {
        void SetCustomTranslations(int coId, IList<CustomTranslation> translations, string hash);
    }
}
