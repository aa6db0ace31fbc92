/*
 * Event argument wrapping one CoReportEntity, which is read-only after construction and stored as
 * given, null included.
 */
using Zenralix.Interfaces.Presenters.CoReportPresenter.Beans;
using System;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.EventsArgs
{
	public class CoReportEntityArgs : EventArgs
	{
		public CoReportEntity Value { get; }

		public CoReportEntityArgs(CoReportEntity value)
		{
			Value = value;
		}
	}
}
