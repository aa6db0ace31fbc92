/*
 * Immutable pair of a header text and a SyncAction callback, both fixed at construction.
 */
using System;

namespace Zenralix.Interfaces.Presenters.DebugMode.Beans;

public class DebugModeItem
{
	public DebugModeItem(string header, Action syncAction)
	{
		Header = header;
		SyncAction = syncAction;
	}

	public string Header { get; }
	public Action SyncAction { get; }
}
