/*
 * Builds and runs the action buttons of a custom view. PrepareCustomViewActionsDataSync returns
 * the item list. PrepareCustomViewActionsData returns nothing, leaving
 * CompleteCustomViewActionsDataEvent as this interface's outlet for its items. Both default to
 * ViewButton actions. ParentCoId, ParentCiId and RelatedField are state set on the presenter.
 * HotButtonClick passes its own parent ids and JS field data for one action on one record. The
 * view assigns callbacks to open forms, popups, views and maps, reload the view and switch to edit
 * mode.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;

namespace Zenralix.Interfaces.Presenters.CustomViewActions
{
	public interface ICustomViewActionsPresenter
	{
		Action ShowLoadSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<string> ShowLockMessage { get; set; }
		Action<string, string> ShowMessage { get; set; }
		Action<int, int, int, CustomInstance> OpenForm { get; set; }
		Action<int, int, int, CustomInstance, bool> OpenFormPopup { get; set; }
		Action<int, int, string> OpenView { get; set; }
		Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }
		Action<int, int, int, int, int> OpenMapCo2View { get; set; }
		Action ReloadView { get; set; }
		Action SwitchToEditMode { get; set; }

		event EventHandler<CustomActionPresenterItemArgs> CompleteCustomViewActionsDataEvent;

		int ParentCoId { get; set; }
		int ParentCiId { get; set; }
		IJsFieldData RelatedField { get; set; }

		IList<CustomActionPresenterItem> PrepareCustomViewActionsDataSync(
			int coId,
			int viewId,
			CustomActionViewMode viewMode,
			CustomActionType customActionType = CustomActionType.ViewButton);
		void PrepareCustomViewActionsData(
			int coId,
			int viewId,
			CustomActionViewMode viewMode,
			CustomActionType customActionType = CustomActionType.ViewButton);

		bool IsCustomViewActionCreate(CustomActionPresenterItem item);
		void HotButtonClick(
			int ciId,
			int coId,
			int actionId,
			int viewId,
			int parentCiId,
			int parentCoId,
			int parentFieldId,
			IJsFieldData[] jsFieldsData);
	}
}
