/*
 * Opens related views from a form. The view assigns the OpenRelatedView, spinner, message and
 * toast callbacks, and SetJsEnvironment supplies a script environment configuration and a form
 * mode string.
 */
using System;

using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface ICustomObjectFormRelatedOperation
	{
		Action<string> ShowSpinner { get; set; }
		Action HideSpinner { get; set; }
		Action<RelatedItemParams, int> OpenRelatedView { get; set; }
		Action<string, string> ShowMessage { get; set; }
		Action<string, string> ShowToast { get; set; }

		/// <summary>
		/// The related id is a long, unlike the int ids beside it.
		/// </summary>
		void TryOpenRelatedView(int coId, int viewId, long id, int formId, int fieldId);
		void SetJsEnvironment(IJsEnvironmentBuilderConfiguration jsEnvironmentBuilderConfig, string formMode);
	}
}
