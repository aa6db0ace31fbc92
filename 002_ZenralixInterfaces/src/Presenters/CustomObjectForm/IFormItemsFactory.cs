/*
 * Turns a custom field into form text, returned as a stored value, a single visible value, or a
 * list of visible values.
 */
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface IFormItemsFactory
	{
		string GetFormItemValue(ICustomField field);

		string GetFormItemVisibleValue(ICustomField field);

		IList<string> GetFormItemVisibleValues(ICustomField field);
	}
}
