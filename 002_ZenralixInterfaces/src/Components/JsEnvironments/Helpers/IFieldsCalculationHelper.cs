using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.JsEnvironments.Helpers;

/// <summary>
/// Works out the stored text and the displayed text of a field value; when val is null the
/// record's dynamic parameter is used instead.
/// </summary>
public interface IFieldsCalculationHelper
{
	string CalculateValueStr(ICustomField field, object val, CustomDynamicParam dynParam);
	/// <summary>
	/// With locally set, referenced records that are not on the device are not fetched.
	/// </summary>
	string CalculateVisibleValue(ICustomField field, object val, CustomDynamicParam dynParam = null, bool locally = false);
}
