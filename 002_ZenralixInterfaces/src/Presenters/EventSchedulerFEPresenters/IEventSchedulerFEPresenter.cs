/*
 * Drives the event fields screen. PrepareEventFieldsViewData takes an event id and a folder id,
 * and ShowFields receives the table rows.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans;

namespace Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters
{
	public interface IEventSchedulerFEPresenter
	{
		Action<string> SetTitle { get; set; }
		Action<string> Alert { get; set; }
		Action<IList<IEventSchedulerFETableItem>> ShowFields { get; set; }
		Action<int, string> OpenFolder { set; } 
		Action<string> StartLoading { get; set; }
		Action StopLoading { get; set; }
		Action<FlexMedia> OpenCameraWithCurSource { set; }
		/// <summary>
		/// Get-only, so the presenter supplies this delegate for the view to invoke. OpenFolder and
		/// OpenCameraWithCurSource are set-only and cannot be read back through this interface.
		/// </summary>
		Action<byte[]> CameraImageReady { get; }
		Action<int, string> AddVideoToField { get; }
		
		void PrepareEventFieldsViewData(int eventId, string folderId);
		void UpdateEventFieldsTable();
	}
}
