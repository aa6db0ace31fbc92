namespace Zenralix.Interfaces.Components.JsEnvironments.Beans;

/// <summary>
/// How a record opened for a script may be used; Read opens it for reading only.
/// </summary>
public enum ObjectInstanceMode
{
	Read = 0
}
