/*
 * Declares a download list: PrepareDownloadViewData starts preparation, the event signals
 * completion, and rows are detailed by index.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.TXPresenters
{
    public interface ITXManagerPresenter
    {
        event EventHandler PrepareDownloadViewDataCompleteEvent;

        IList<TXManagerViewControllerItem> DownloadViewData { get; }

        void PrepareDownloadViewData();

        TxRowDetailsData GetTXRowDetailsData(int index);
    }
}
