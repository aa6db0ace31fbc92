/*
 * Declares what a custom object form screen and its presenter expect from each other. The view
 * assigns the Action callbacks so the presenter can set the title, show spinners, messages, toasts
 * and confirmations. It subscribes to the events to learn when tabs, related items, RTL items and
 * form items are ready. Work on the open record is split across the operation objects exposed here
 * for entering values, sending, saving, deleting, attachments and comments. SetUpPresenter and
 * SetUpPresenterWithRefresh identify the record by object, instance and view ids, with optional
 * parent ids for a form opened from another record.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface ICustomObjectFormPresenter
	{
		Action<string, string, bool> UpdateTitle { get; set; }
		Action<string> ShowSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<string> ShowMessage { get; set; }
		Action<string> ShowInfoToast { get; set; }
		Action<string> ShowErrorToast { get; set; }
		Action BeforeRaiseChangeCustomObjectFormItemsEventAction { get; set; }
		/// <summary>
		/// Takes a message and two callbacks; which callback runs is up to the view's
		/// implementation.
		/// </summary>
		Action<string, Action, Action> Confirm { get; set; }

		event EventHandler LoadDataFromPresaveEvent;
		event EventHandler FormStatusChangeEvent;
		event EventHandler ChangeCustomObjectFormItemsEvent;
		event EventHandler<CustomObjectFormTabsArgs> CompletedCustomObjectFormTabsEvent;
		event EventHandler<CustomObjectRelatedItemsArgs> CompletedCustomObjectRelatedItemsEvent;
		event EventHandler<CustomObjectRtlItemsArgs> CompletedCustomObjectRTLItemsEvent;

		ICustomObjectFormEnterValueOperation CoFormEnterValueOperation { get; }
		ICustomObjectFormSendOperation CoFormSendOperation { get; }
		ICustomObjectFormSaveOperation CoFormSaveOperation { get; }
		ICustomObjectFormDeleteOperation CoFormDeleteOperation { get; }
		ICustomObjectCreateAttachmentOperation CoCreateAttachmentOperation { get; }
		ICustomObjectDeleteAttachmentOperation CoDeleteAttachmentOperation { get; }
		ICustomObjectCreateCommentOperation CoCreateCommentOperation { get; }
		IList<CustomObjectFormTab> FormTabs { get; }
		int FormId { get; }

		/// <summary>
		/// Parent ids default to 0. Source defaults to Recalculate, which has the same value as
		/// NoSource, documented as building the form from the record's values.
		/// </summary>
		void SetUpPresenter(
			int coId,
			int ciId,
			int viewId,
			int parentCoId = 0,
			int parentCiId = 0,
			int parentFieldId = 0,
			CustomInstance instance = null,
			SetUpPresenterSource source = SetUpPresenterSource.Recalculate);
		void SetUpPresenterWithRefresh(
			int objectId,
			int instanceId,
			int viewId,
			int parentCoId = 0,
			int parentCiId = 0,
			int parentFieldId = 0);

		void LoadDataFromPresave(int coId, int ciId, int viewId, int parentCoId = 0, int parentCiId = 0, int parentFieldId = 0);
		void RequestTabTitles();
		/// <summary>
		/// Takes a tab position, not a tab id, and returns that tab's form items directly rather
		/// than through an event.
		/// </summary>
		IList<CustomObjectFormItem> RequestCustomObjectFormItems(int tabPosition);
		bool IsInstanceChanged();
		void OnExitFormWithoutSaving();

		void OnCommonAttachmentsChanged();
	}
}
