using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// The open form's record, its parent and its fields, for access scripts that run while the form
	/// is open.
	/// </summary>
	public interface IJsFormParams
	{
		int InstanceId { get; }
		int ParentCoId { get; }
		int ParentCiId { get; }
		IList<IJsFieldData> FormItems { get; }
	}
}
