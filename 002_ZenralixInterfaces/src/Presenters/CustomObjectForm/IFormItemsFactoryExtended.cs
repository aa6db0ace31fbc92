/*
 * Adds per-kind formatting to IFormItemsFactory. Each method turns a raw value of one field kind
 * (text, signature, boolean, enum, journal or date-time) into visible text. GetDefaultValueName
 * takes a reference field and a dynamic parameter; the text and journal methods also take a
 * defaultValue string.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface IFormItemsFactoryExtended : IFormItemsFactory
	{
		string GetFormItemVisibleValueForText(ICustomFieldText field, string defaultValue);

		string GetFormItemVisibleValueForSignature(string value);

		string GetFormItemVisibleValueForBoolean(string value);

		string GetFormItemVisibleValueForEnum(ICustomFieldArray field, string value);

		string GetFormItemVisibleValueForJournal(CustomDynamicParam dynamicVal, string defaultValue);

		string GetFormItemVisibleValueForDateTime(ICustomFieldDateTime field, string value);

		string GetDefaultValueName(ICustomFieldReferenceData referenceField, CustomDynamicParam dynParam);
	}
}
