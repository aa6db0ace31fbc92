/*
 * Extends a custom view to build a related list and load further instances of it.
 */
namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomRelatedViewPresenter : ICustomViewPresenter
	{
		void RequestToBuildRelatedViewData(
			int coId,
			int viewId,
			int parentCiId,
			long relatedId,
			int parentCoId,
			int parentFieldId);
		void LoadNextRelatedViewInstances();
	}
}
