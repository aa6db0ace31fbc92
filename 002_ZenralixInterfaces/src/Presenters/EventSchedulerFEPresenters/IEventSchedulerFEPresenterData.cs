/*
 * Holds the event screen's shared state: the current event, its content list and title, a site
 * flag, and ChangeCurrentContentEvent.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Events.Models;

namespace Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters
{
	public interface IEventSchedulerFEPresenterData
	{
		Event CurrentEvent { get; set; } 
		IList<FlexBase> CurrentContent { get; set; } 
		string CurrentContentTitle { get; set; }
		bool IsSitePresent { get; }

		event EventHandler ChangeCurrentContentEvent;
	}
}
