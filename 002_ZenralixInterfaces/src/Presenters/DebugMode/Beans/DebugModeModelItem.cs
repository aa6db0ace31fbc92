/*
 * Immutable pair of a header and a SyncAction callback, the same shape as DebugModeItem, fixed at
 * construction.
 */
using System;

namespace Zenralix.Interfaces.Presenters.DebugMode.Beans;

public class DebugModeModelItem
{
	public DebugModeModelItem(string header, Action syncAction)
	{
		Header = header;
		SyncAction = syncAction;
	}

	public string Header { get; }
	public Action SyncAction { get; }
}
