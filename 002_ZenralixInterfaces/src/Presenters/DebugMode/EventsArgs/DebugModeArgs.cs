/*
 * Event arguments that hand a list of DebugModeItem entries to subscribers through the get-only
 * Value property.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.DebugMode.Beans;

namespace Zenralix.Interfaces.Presenters.DebugMode.EventsArgs;

public class DebugModeArgs : EventArgs
{
	public IList<DebugModeItem> Value { get; }

	public DebugModeArgs(IList<DebugModeItem> value)
	{
		Value = value;
	}
}
