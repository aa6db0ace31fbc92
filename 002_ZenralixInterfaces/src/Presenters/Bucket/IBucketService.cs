/*
 * Bucket screen service. UI hooks such as refresh start and stop, data fill, a loading pop and
 * returning to the root view are set as Action callbacks. The methods show events, sync them,
 * accept retrieval, and map a touched row index to its Event.
 */
using System;
using Zenralix.Interfaces.Components.Events.Models;

namespace Zenralix.Interfaces.Presenters.Bucket
{
    public interface IBucketService
    {
        Action StartRefresh { get; set; }
        Action StopRefresh { get; set; }
        Action FillEventViewData { get; set; }
        Action BucketLoadingPopStart { get; set; }
        Action BackToRootViewController { get; set; }

        Event GetCurTouchedEvent(int row);

        void ShowBucketEvents();
        void SyncBucketEvents();
        void AcceptRetrieving();
    }
}
