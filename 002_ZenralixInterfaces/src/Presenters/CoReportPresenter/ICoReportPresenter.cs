/*
 * Custom object report presenter. The view sets spinner, error, toast, missing-data, title and
 * navigation callbacks. RequestToBuildViewData then builds data for a coId and viewId, and
 * DataSetChangedEvent delivers the result. Link clicks arrive either as separate path and query or
 * as one combined string.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Presenters.CoReportPresenter.EventsArgs;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter
{
    public interface ICoReportPresenter
    {
        Action ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowErrorMessage { get; set; }
        Action<string> ShowToast { get; set; }
        Action<string> ShowAbsentDataMessage { get; set; }
        Action<int, int, string> OpenView { get; set; }

        /// <summary>
        /// Two-int navigation callbacks; OpenForm here takes only two ints, unlike the calendar
        /// presenter's version.
        /// </summary>
        Action<int, int> OpenForm { get; set; }
        Action<int, int> SwitchView { get; set; }
        Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }
        /// <summary>
        /// Separate map callback that takes five ints, unlike OpenMapView's mixed arguments.
        /// </summary>
        Action<int, int, int, int, int> OpenMapCo2View { get; set; }  
        Action<string> UpdateTitle { get; set; }
        event EventHandler<CoReportEntityArgs> DataSetChangedEvent;

        void RequestToBuildViewData(int coId, int viewId);

        void OnLinkClicked(string path, string query);
        
        /// <summary>
        /// Combined form: path and query come as one string rather than two.
        /// </summary>
        void OnLinkClicked(string pathAndQuery);
    }
}
