using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.JsEnvironments.Helpers;

/// <summary>
/// Prepares a record for scripts: its field data, and a script environment holding it.
/// </summary>
public interface IPrepareJsHelper
{
	/// <summary>
	/// One entry per field, in the order given; a field that cannot be worked out is left out.
	/// </summary>
	IList<IJsFieldData> CalculateJsData(CustomInstance instance, IEnumerable<ICustomField> fields);
	/// <summary>
	/// Builds an environment for the record and works out the field states (visible, enabled,
	/// required) with it; jsData is replaced by the field data with those states set.
	/// </summary>
	IJsEnvironment PrepareJsEnvironment(CustomInstance ci, IList<ICustomField> fields, ref IList<IJsFieldData> jsData);
}
