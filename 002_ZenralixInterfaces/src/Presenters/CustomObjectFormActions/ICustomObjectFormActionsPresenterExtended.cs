/*
 * Extends the form actions presenter with what is needed to run an action. The view assigns
 * callbacks for spinners, lock and other messages, opening forms, views and maps, going back,
 * closing and refreshing the form, and the update, create, delete and attachments actions. It
 * subscribes to the completion and instance-created events. SetJsEnvironment and
 * SetCustomObjectFormData give the presenter its script and form context.
 * PrepareCustomObjectFormActionsData works on an object, view and instance and returns nothing,
 * while ConstructFieldActions returns one field's actions directly.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectFormActions
{
	public interface ICustomObjectFormActionsPresenterExtended : ICustomObjectFormActionsPresenter
	{
		event EventHandler<BoolEventArgs> CustomObjectFormActionCompleteEvent;
		event EventHandler<CustomItemsIdsArgs> CustomObjectFormActionInstanceCreatedEvent;

		Action<string> ShowSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<string> ShowLockMessage { get; set; }
		Action<string, string> ShowMessage { get; set; }
		Action<int, int, int, int, int, CustomInstance, string, string> OpenForm { get; set; }
		/// <summary>
		/// Takes one more int than OpenForm; both end with an instance and two strings.
		/// </summary>
		Action<int, int, int, int, int, int, CustomInstance, string, string> ReOpenForm { get; set; }
		Action<int, int, string> OpenView { get; set; }
		Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }
		Action GoBack { get; set; }
		Action CustomActionUpdate { get; set; }
		Action CustomActionCreate { get; set; }
		Action<int, int> CustomActionDelete { get; set; }
		Action<int, int> OpenAttachments { get; set; }
		Action CloseForm { get; set; }
		Action RefreshForm { get; set; }
		/// <summary>
		/// A Func&lt;bool&gt;, so the presenter reads a yes-or-no answer from the view instead of
		/// only notifying it.
		/// </summary>
		Func<bool> SysDefBeforeFunc { get; set; }
		Action<CustomActionResult> ActionResultInterceptor { get; set; }

		void PreFetchData(int objectId);
		void SetJsEnvironment(IJsEnvironment js);
		void SetCustomObjectFormData(ICustomObjectFormPresenterData formData);
		
		void PrepareCustomObjectFormActionsData(int coId, int viewId, int ciId);
		IList<CustomActionPresenterItem> ConstructFieldActions(
			int fieldId,
			string fieldAlias,
			IList<int> actionIds,
			int coId,
			int viewId);
	}
}
