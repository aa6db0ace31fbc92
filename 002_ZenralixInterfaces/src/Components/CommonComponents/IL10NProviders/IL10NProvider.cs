/*
 * Looks up localized strings by numeric id or by name. Lookups can be scoped to a coId and a
 * locale, and each takes a default message.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;

public interface IL10NProvider
{
   object Context { get; set; }

   string GetStringFor(int id,string defaultMessage);

   string GetStringFor(string name,string defaultMessage);

   string GetStringFor(int coId,string name,string defaultMessage);

   string GetStringFor(int coId,string name,string locale,string defaultMessage);

   string GetLocaleNameByLanguage(string language);
}
