/*
 * Extends a custom view for global references. Models are listed per object and field, one is
 * chosen with OnModelSelected, and items are searched by query within a parent form and related
 * data.
 */
using System;

using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomGlobalReferenceViewPresenter : ICustomViewPresenter
	{
		Action<ShortModelInfo> AddGlobalReferenceModelItem { get; set; }
		Action<RelatedItemParams> OpenSelectGlobalRefRecord { get; set; }

		void RequestModelsList(int coId, int fieldId);
		void OnModelSelected(int coId, int fieldId, int referenceCoId);

		void RequestGlobalReferenceItems(FormParams parentForm, RelatedItemParams relatedData, string query);
	}
}
