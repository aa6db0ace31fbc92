/*
 * Extends a custom view with selecting a record for a given field.
 */
namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomAssociationViewPresenter : ICustomViewPresenter
	{
		void OnSelected(int coId, int ciId, int fieldId);
	}
}
