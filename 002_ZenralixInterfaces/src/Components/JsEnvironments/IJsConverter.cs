namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// Converts CLR values into script values, so they can be passed into an environment.
/// </summary>
public interface IJsConverter
{
	object ToJsValue(object obj);
}
