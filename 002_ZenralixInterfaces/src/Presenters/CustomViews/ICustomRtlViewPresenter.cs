/*
 * Extends a custom view for RTL fields. RequestRtlInstances returns instances directly.
 * RequestRtlItems, CreateRtlItem and CalculatePermissionForCreate return nothing, leaving the two
 * events and the inherited callbacks as their outlets. CompleteCalculatePermissionForCreateEvent
 * carries a BoolEventArgs.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.CustomViews.EventsArgs;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomRtlViewPresenter : ICustomViewPresenter
	{
		event EventHandler<BoolEventArgs> CompleteCalculatePermissionForCreateEvent;
		event EventHandler<RtlItemsEventArgs> CompleteCalculateRtlItemsEvent;

		IList<CustomReferenceInstance> RequestRtlInstances(
			int coId,
			int ciId,
			int parentCoId,
			int parentCiId,
			int fieldId,
			int formId,
			bool constructDisplayFormat,
			string query,
			int offset,
			IList<CustomObjectFormItem> formItems);

		/// <summary>
		/// Takes a concrete List&lt;int&gt; for selectedIds, unlike the IList parameters elsewhere
		/// in these interfaces.
		/// </summary>
		void RequestRtlItems(
			FormParams parentForm,
			RelatedItemParams relatedData,
			bool constructDisplayFormat,
			string query,
			int offset,
			List<int> selectedIds,
			bool isView);
		void CreateRtlItem(int coId, int fieldId);
		void CalculatePermissionForCreate(int coId, int fieldId);
		bool IsRtlCoId(int coId, int fieldId, int refCoId);
	}
}
