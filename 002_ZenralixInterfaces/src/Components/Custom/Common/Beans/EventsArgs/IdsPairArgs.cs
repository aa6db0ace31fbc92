/*
 * Event arguments that carry one IdsPair, stored as given by the constructor and read-only
 * afterwards.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Common.Beans;

namespace Zenralix.Interfaces.Components.Custom.Common.Beans.EventsArgs
{
	public class IdsPairArgs : EventArgs
	{
		#region Properties

		public IdsPair Ids { get; }
		#endregion

		#region Building

		public IdsPairArgs(IdsPair ids) => Ids = ids;

		#endregion
	}
}
