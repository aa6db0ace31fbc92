namespace Zenralix.Interfaces.Components.JsEnvironments.Logics;

/// <summary>
/// Creates a new permissions logic for each script environment.
/// </summary>
public interface IJsPermissionsLogicBuilder
{
	IJsPermissionsLogic Build();
}
