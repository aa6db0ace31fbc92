/*
 * Holds the current language as an acronym string that can be read and written.
 */
namespace Zenralix.Interfaces.Components.CommonComponents;

public interface ITranslationSettings
{
   string LanguageAcronym { get; set; }
}
