using System.ComponentModel;

namespace Zenralix.Interfaces.Components.JsEnvironments.Beans;

/// <summary>
/// The draw action in progress on a map. The Description strings are the action names scripts
/// get; None has none, as there is no action.
/// </summary>
public enum MapDrawAction
{
	None = 0,

	[Description("create")]
	Create = 1,

	[Description("update")]
	Update = 2,

	[Description("delete")]
	Delete = 3
}
