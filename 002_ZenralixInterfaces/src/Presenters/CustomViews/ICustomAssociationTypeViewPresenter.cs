/*
 * Extends ICustomViewPresenter for associations. Its RequestToBuildViewData overload takes a
 * required conditions string and an isPoint flag, and OnSelected takes an addNew flag.
 */
using System;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
	public interface ICustomAssociationTypeViewPresenter : ICustomViewPresenter
	{
		Action<int, int> OpenAssociation { get; set; }
		Action<int, int, int> OpenAssociationForm { get; set; }
		Action<string> ExitWithError { get; set; }

		void RequestToBuildViewData(int coId, int viewId, string conditions, bool isPoint);
		void OnSelected(int coId, int ciId, bool addNew);
	}
}
