/*
 * Immutable map action entry holding an id, a name and an OnActionSelect callback that takes an
 * int.
 */
using System;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class MapActionItemContext
{
	public int Id { get; }
	public string Name { get; }
	public Action<int> OnActionSelect { get; }

	public MapActionItemContext(int id, string name, Action<int> onActionSelect)
	{
		Id = id;
		Name = name;
		OnActionSelect = onActionSelect;
	}
}
