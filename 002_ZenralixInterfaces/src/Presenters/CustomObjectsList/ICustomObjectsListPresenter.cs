/*
 * Exposes a read-only list of visible custom objects, an IsLoaded flag, SourceUpdatedEvent, and
 * calls to request loading and to toggle a favorite by id.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Presenters.CustomObjectsList.Beans;

namespace Zenralix.Interfaces.Presenters.CustomObjectsList
{
	public interface ICustomObjectsListPresenter
	{
		event EventHandler SourceUpdatedEvent;

		bool IsLoaded { get; }

		IReadOnlyList<CustomObjectItem> GetVisibleObjects();

		void RequestLoad();

		void ToggleFavorite(int id);
	}
}
