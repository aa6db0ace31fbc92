using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.JsEnvironments.Helpers;

/// <summary>
/// Runs the access scripts of a model and of a view to decide whether the user may open the view.
/// </summary>
public interface IAccessScriptChecker
{
	/// <summary>
	/// False when either script denies access; error then holds a message for the user, and null
	/// otherwise.
	/// </summary>
	bool CanOpenView(int coId, int viewId, out string error);
	/// <summary>
	/// As the other overload, with the scripts seeing the open form as the parent record.
	/// </summary>
	bool CanOpenView(int coId, int viewId, IJsFormParams form, out string error);
}
