namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A column (field group) of a form section, found by scripts through its alias.
	/// </summary>
	public interface IJsFormColumn
	{
		string Alias { get; }
	}
}
