namespace Zenralix.Interfaces.Components.JsEnvironments.Beans;

/// <summary>
/// Kind of a message that a script shows to the user; scripts name it with strings such as
/// "info", "warning" or "error".
/// </summary>
public enum AlertType
{
	Info,
	Success,
	Warning,
	Error
}
