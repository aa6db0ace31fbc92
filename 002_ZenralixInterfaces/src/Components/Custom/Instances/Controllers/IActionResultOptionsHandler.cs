namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers;

/// <summary>
/// Applies the options that come back with an action result, such as a record removed by the
/// action.
/// </summary>
public interface IActionResultOptionsHandler
{
	/// <summary>
	/// Takes the options as a JSON object text; unknown option keys are skipped.
	/// </summary>
	void Handle(string optionsJson);
}
