namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// Marks a UI object that is shown on a map (as opposed to a form or a view).
	/// </summary>
	public interface IJsMapItemUiObject
	{
	}
}
