/*
 * Event argument carrying a single ConnectorGraphValue, which is set once in the constructor and
 * cannot be replaced afterwards.
 */
using Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;
using System;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.EventsArgs
{
	#region Actions

	public class ConnectorGraphValueArgs : EventArgs
	{
		public ConnectorGraphValue Value { get; }

		public ConnectorGraphValueArgs(ConnectorGraphValue value)
		{
			Value = value;
		}
	}

	#endregion
}
