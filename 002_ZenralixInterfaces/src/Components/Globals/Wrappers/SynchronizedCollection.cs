namespace Zenralix.Interfaces.Components.Globals.Wrappers;

/// <summary>
/// A list that callers on several threads may add to, remove from and search at once: every
/// call takes the same lock.
/// </summary>
public class SynchronizedCollection<T>
{
	private readonly List<T> _items = new();

	public void Add(T item)
	{
		lock (_items) _items.Add(item);
	}

	public bool Remove(T item)
	{
		lock (_items) return _items.Remove(item);
	}

	public bool Contains(T item)
	{
		lock (_items) return _items.Contains(item);
	}
}
