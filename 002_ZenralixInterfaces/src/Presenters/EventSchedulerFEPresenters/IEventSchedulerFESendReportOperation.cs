/*
 * Sends the event report; AskSendPartialReport takes a message and an action.
 */
using System;

namespace Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters
{
	public interface IEventSchedulerFESendReportOperation
	{
		Action<string> ShowAlert { get; set; }
		Action<string, Action> AskSendPartialReport { get; set; }
		Action CloseReport { get; set; }
		
		void SendReport();
	}
}
