/*
 * Plain mutable holder for one field's value: parameter id, alias, type, raw value and display
 * text, with no serialization attributes.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	public class CustomFieldValueHolder
	{
		public int DynParamId { get; set; }

		public string FieldAlias { get; set; }

		public CustomFieldType FieldType { get; set; }

		public object FieldValue { get; set; }

		public string FieldVisibleValue { get; set; }
	}
}
