namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A position handed to scripts, in degrees; lower-case names are the names scripts use.
	/// </summary>
	public interface IJsCoordinates
	{
		double latitude { get; }
		double longitude { get; }
	}
}
