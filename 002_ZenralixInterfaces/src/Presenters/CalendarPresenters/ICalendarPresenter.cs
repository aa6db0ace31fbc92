/*
 * Calendar screen presenter. The view sets its UI hooks as callbacks; the presenter then builds
 * data for a coId, viewId and date through RequestToBuildViewData. Results come back through three
 * events: calendar data, legend groups and action item groups. NumOfDays is read-write, and
 * tapping an empty slot passes its DateTime to OnTapFreeSpace.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans.EventsArgs;
using Zenralix.Interfaces.Presenters.PresenterItems;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters
{
    public interface ICalendarPresenter
    {
        event EventHandler<CalendarEventArgs> NewDataEvent;
        event EventHandler<LegendGroupsEventArgs> LegendItemsEvent;
        event EventHandler<ActionPresenterItemsGroupsEventArgs> ActionItemsGroupsEvent;
        
        int NumOfDays { get; set; }
        Action ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowErrorMessage { get; set; }
        /// <summary>
        /// Opens a form from three ints and the CustomInstance involved.
        /// </summary>
        Action<int, int, int, CustomInstance> OpenForm { get; set; }
        Action<int, int, string> OpenView { get; set; }
        /// <summary>
        /// Signature matches OpenMapView in ICoReportPresenter, so one view handler can serve both
        /// presenters.
        /// </summary>
        Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }
        Action<string, string> UpdateTitle { get; set; }
        /// <summary>
        /// The last argument is the continuation: the view calls it with the chosen int and a
        /// DateTime once the user confirms a model from the ShortModelInfo list.
        /// </summary>
        Action<string, IList<ShortModelInfo>, DateTime, Action<int, DateTime>> ConfirmModel { get; set; }
        /// <summary>
        /// Same continuation shape as ConfirmModel, but the view gets a single int and a DateTime
        /// instead of a list.
        /// </summary>
        Action<string, int, DateTime, Action<int, DateTime>> ConfirmDate { get; set; }

        void RequestToBuildViewData(int coId, int viewId, DateTime date);
        
        void OnTapFreeSpace(DateTime date);
    }
}
