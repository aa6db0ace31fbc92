/*
 * Extends a custom view to load reference items for a field. By default the query is empty, the
 * offset is 0 and formItems is null.
 */
using System.Collections.Generic;

using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomReferenceViewPresenter : ICustomViewPresenter
	{
		void RequestReferenceItems(
			int coId,
			int ciId,
			int fieldId,
			int parentCoId,
			int parentCiId,
			string query = "",
			int offset = 0,
			IList<CustomObjectFormItem> formItems = null);
	}
}
