namespace Zenralix.Interfaces.Components.Globals.Converters
{
	/// <summary>
	/// An object that is written to JSON as the value ToJson returns (see JsonSerializableConverter),
	/// e.g. a plain dictionary in place of a script wrapper.
	/// </summary>
	public interface IJsonSerializable
	{
		object ToJson();
	}
}
