using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A section (tab) of a form, found by scripts through its alias, with its columns.
	/// </summary>
	public interface IJsFormSection
	{
		string Alias { get; }
		IList<IJsFormColumn> Columns { get; }
	}
}
