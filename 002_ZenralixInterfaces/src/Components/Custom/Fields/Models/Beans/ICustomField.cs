/*
 * Full definition of one custom field, adding ICustomFieldSubject to the id from ICustomFieldBase.
 * It holds the alias and type, script strings for required, read-only, hidden, default value and
 * cell edit, boolean flags, a raw options string and the ids of linked actions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomField: ICustomFieldSubject,ICustomFieldBase
{
   [DataMember(Name = "alias")] string Alias { get; }

   /// <summary>
   /// The only member here without a DataMember name.
   /// </summary>
   CustomFieldType FieldType { get; }

   [DataMember(Name = "required")]
   string RequiredScript { get; }

   [DataMember(Name = "read_only")]
   string ReadOnlyScript { get; }

   [DataMember(Name = "hidden")]
   string HiddenScript { get; }

   [DataMember(Name = "default_value_script")]
   string DefaultValueScript { get; }

   [DataMember(Name = "cell_edit")]
   string CellEditScript { get; }

   /// <summary>
   /// The flags m, l and h are plain booleans, kept separate from the required, read_only and
   /// hidden script strings.
   /// </summary>
   [DataMember(Name = "m")]
   bool Mandatory { get; }

   [DataMember(Name = "l")]
   bool Lock { get; }

   [DataMember(Name = "h")]
   bool Hide { get; }

   [DataMember(Name = "audit")]
   bool IsAudit { get; }

   [DataMember(Name = "comment")]
   bool IsComment { get; }

   [DataMember(Name = "photo")]
   bool IsPhoto { get; }

   [DataMember(Name = "video")]
   bool IsVideo { get; }

   [DataMember(Name = "system")]
   bool IsSystem { get; }
   [DataMember(Name = "field_options")]
   string FieldOptions { get; }

   [DataMember(Name = "auto_delete_photo")]
   bool AutoDeletePhoto { get; }

   [DataMember(Name = "action_ids")]
   IList<int> ActionIds { get; }
}
