namespace Zenralix.Interfaces.Components.Globals.Wrappers;

/// <summary>
/// Holds a value type in an object, so that everyone holding the same wrapper sees a change of
/// Value.
/// </summary>
public class StructWrapper<T> where T : struct
{
	public T Value { get; set; }

	public StructWrapper(T value)
	{
		Value = value;
	}

	/// <summary>
	/// A null wrapper gives the default value.
	/// </summary>
	public static explicit operator T(StructWrapper<T> wrapper) => wrapper?.Value ?? default;

	public override string ToString() => Value.ToString();
}
