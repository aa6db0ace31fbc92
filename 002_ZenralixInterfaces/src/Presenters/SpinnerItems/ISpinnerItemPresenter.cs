/*
 * Declares the presenter for a view picker: items are prepared per object id, and results are also
 * announced through completion and update events.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.SpinnerItems.Beans;
using Zenralix.Interfaces.Presenters.SpinnerItems.EventsArgs;

namespace Zenralix.Interfaces.Presenters.SpinnerItems
{
    public interface ISpinnerItemPresenter
    {
        event EventHandler<SpinnerViewItemsArgs> CompleteSpinnerViewDataEvent;
        event EventHandler<SpinnerViewItemsArgs> UpdateSpinnerViewDataEvent;

        int LastActiveView { get; }

        IList<SpinnerItem> PrepareSpinnerViewData(int coId);
        /// <summary>
        /// Takes a view id as well, and returns nothing, so its output comes through the events.
        /// </summary>
        void UpdateSpinnerViewData(int coId, int viewId);
    }
}
