/*
 * Sends a form to create or update a record. The outcome goes to ShowSendOperationResult as a
 * SendOperationStatus, where Error is the same value as Fail. OnCreateSuccessEvent carries
 * CustomItemsIdsArgs.
 */
using System;

using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface ICustomObjectFormSendOperation
	{
		event EventHandler<CustomItemsIdsArgs> OnCreateSuccessEvent;

		Action<string> ShowSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<SendOperationStatus, string> ShowSendOperationResult { get; set; }

		bool AllRequiredFieldAreFilled();
		void SendUpdateForm();
		void SendCreateForm();
	}
}
