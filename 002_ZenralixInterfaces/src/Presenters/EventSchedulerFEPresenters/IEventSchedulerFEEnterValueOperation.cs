/*
 * Reacts to a touched row of the event fields table through OnRowTouched. The view supplies
 * callbacks for folders, camera, video, table refresh, unknown rows and the completion alert.
 */
using System;

using Zenralix.Interfaces.Components.Beans.FlexObjects;

namespace Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters
{
	public interface IEventSchedulerFEEnterValueOperation
	{
		Action<int, string> OpenFolder { get; set; }
		Action<FlexMedia> OpenCameraWithCurSource { get; set; }
		Action<int, string> AddVideoToField { get; set; }
		Action<byte[]> CameraImageReady { get; set; }
		Action UpdateEventFieldsTable { get; set; }
		Action UnknownRowType { get; set; }
		Action ShowCompleteEventAlert { get; set; }

		void OnRowTouched(int row, object value);
	}
}
