namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A field of a record wrapped for scripts; the script API itself is on the derived wrappers,
	/// such as <see cref="IJsPlasticineFieldWrapper"/>.
	/// </summary>
	public interface IJsFieldWrapper
	{
	}
}
