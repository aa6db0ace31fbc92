/*
 * Event arguments that carry the list of spinner items. The list is set once by the constructor.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.SpinnerItems.Beans;

namespace Zenralix.Interfaces.Presenters.SpinnerItems.EventsArgs
{
	public class SpinnerViewItemsArgs : EventArgs
	{
		public IList<SpinnerItem> Value { get; }

		public SpinnerViewItemsArgs(IList<SpinnerItem> value)
		{
			Value = value;
		}
	}

}
