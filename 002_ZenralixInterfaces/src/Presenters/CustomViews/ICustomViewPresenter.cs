/*
 * Base contract for the custom view presenters; the other view presenter interfaces here extend
 * it. The view assigns callbacks for spinners, messages, and navigation to forms, views, reports,
 * maps and calendars. Further callbacks update, remove, lock and unlock rows.
 * RequestToBuildViewData has null defaults for conditions and options, and LoadNextViewInstances
 * returns a bool. Groups are read with GetViewGroups and chosen with SelectGroup.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomViewPresenter
	{
		Action ShowSpinner { get; set; }
		Action ShowLoadSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<string> ShowErrorMessage { get; set; }
		Action<string, string> ShowMessage { get; set; }
		Action<string> ShowViewLoadingError { get; set; }
		Action<int, int, int, CustomInstance> OpenForm { get; set; }
		Action<int, int, string> OpenView { get; set; }

		Action<int, int> OpenReport { get; set; }
		Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }
		Action<int, int, int, int, int> OpenMapCo2View { get; set; }
		Action<int, int> OpenCalendar { get; set; }
		Action<int, int> OpenCalendarCo2 { get; set; }
		Action<string, string, bool> UpdateTitle { get; set; }
		Action StartSearchSpinner { get; set; }
		Action StopSearchSpinner { get; set; }
		Action<string> ShowEmptyTableMessage { get; set; }
		Action<GridViewRow, bool> UpdateRow { get; set; }
		Action<GridViewRow> RemoveRow { get; set; }
		Action<int, int> LockRecord { get; set; }
		Action<int, int> UnlockRecord { get; set; }

		event EventHandler<int> DataSetChangedEvent;
		event EventHandler DataLoadingErrorEvent;

		IList<GridViewSection> ViewSections { get; }

		bool IsRefreshAvailable { get; }
		string QuickSearchHint { get; }
		bool IsGroupedView { get; }
		int? SelectedGroupId { get; }
		void RequestToBuildViewData(int coId, int viewId, string conditions = null, IDictionary<string, object> options = null);
		bool LoadNextViewInstances();
		IList<GridViewGroup> GetViewGroups();
		/// <summary>
		/// Accepts null, matching the nullable SelectedGroupId.
		/// </summary>
		void SelectGroup(int? groupId);
		void SyncCustomView(bool showSpinner = true);
		long GetLastSyncTick();
		void OnSymbolTyped(string query);
		void OnFieldTap(int ciId, int fieldId, string value);
		void OnLeaveView();
	}
}
