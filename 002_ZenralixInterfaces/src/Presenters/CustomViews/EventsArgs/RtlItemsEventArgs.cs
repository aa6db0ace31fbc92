/*
 * Event arguments carrying a list of ReferenceInstanceWrapper items, stored unchanged in the
 * get-only Value property.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.CustomViews.Beans;

namespace Zenralix.Interfaces.Presenters.CustomViews.EventsArgs;

public class RtlItemsEventArgs : EventArgs
{
	public RtlItemsEventArgs(IList<ReferenceInstanceWrapper> value)
	{
		Value = value;
	}
	
	public IList<ReferenceInstanceWrapper> Value { get; }
}
