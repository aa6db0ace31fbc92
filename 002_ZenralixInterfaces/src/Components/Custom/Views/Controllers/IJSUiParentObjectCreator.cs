namespace Zenralix.Interfaces.Components.Custom.Views.Controllers;

/// <summary>
/// Builds the script object for the parent of a form or view: the parent record's form when
/// there is a parent record, otherwise the parent view.
/// </summary>
public interface IJSUiParentObjectCreator
{
	/// <summary>
	/// Returns a script value; undefined when there is neither a parent record nor a parent view.
	/// </summary>
	object Create(int coId, int parentCoId, int parentCiId, int? parentViewId);
}
