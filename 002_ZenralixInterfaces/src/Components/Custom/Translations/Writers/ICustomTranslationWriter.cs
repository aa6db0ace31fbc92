/*
 * Writes a coId's translations together with their hash, taking them either as a JSON string or as
 * a CustomTranslation list.
 */
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Translations.Writers
{
    public interface ICustomTranslationWriter
    {
        void SetCustomTranslations(int coId, string json, string hash);
        
        void SetCustomTranslations(int coId, IList<CustomTranslation> translations, string hash);
    }
}
