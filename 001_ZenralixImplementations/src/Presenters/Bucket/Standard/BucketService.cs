/*
 * Drives the bucket screen through Action callbacks that the view must assign, since they are
 * invoked without null checks. Selecting a row stores the chosen event, and accepting starts a
 * priority sync of that event on a background task. Status change events from the event controller
 * trigger a redraw through FillEventViewData. Because those events, and the background tasks, may
 * run off the caller's thread, the callbacks can be invoked from any thread.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using static Zenralix.Interfaces.Components.Events.Models.EventOptions;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.Bucket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenralix.Implementations.Presenters.Bucket.Standard
{
    public class BucketService : IBucketService
    {
        private readonly IEventController _eventController;
        private Event _currentEvent;

        public BucketService(IEventController eventController)
        {
            _eventController = eventController;

            _eventController.ResourceAccessStatusChangeEvent += OnRequestDataStatusChangeEvent;
            _eventController.ResourceItemAccessStatusChangeEvent += OnRequestItemDataStatusChangeEvent;
        }

        public Action StartRefresh { get; set; }
        public Action StopRefresh { get; set; }
        public Action FillEventViewData { get; set; }
        public Action BucketLoadingPopStart { get; set; }
        public Action BackToRootViewController { get; set; }

        /// <summary>
        /// Events are sorted by StartDate, as in BucketPresenter, so the row index matches the
        /// displayed row. A row outside the list makes the List indexer throw. The chosen event is
        /// kept for AcceptRetrieving.
        /// </summary>
        public Event GetCurTouchedEvent(int row)
        {
            IList<Event> events = _eventController.GetEventsBucket()
                .OrderBy(x => x.StartDate)
                .ToList();

            _currentEvent = events[row];
            return _currentEvent;
        }

        public void ShowBucketEvents()
        {
            // The returned bucket is not used here. FillEventViewData is expected to read the data
            // itself.
            _eventController.GetEventsBucket();
            FillEventViewData();
        }

        /// <summary>
        /// StartRefresh runs on the caller's thread. StopRefresh runs in a finally on the
        /// background task, so it is called even if the sync throws.
        /// </summary>
        public void SyncBucketEvents()
        {
            StartRefresh();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _eventController.SyncEventsBucket(SyncMode.Both);
                }
                finally
                {
                    StopRefresh();
                }
            });
        }

        /// <summary>
        /// The event is read from _currentEvent when the task runs, and BackToRootViewController is
        /// called at once without waiting for the sync. The selected event is synced first, then
        /// the whole bucket.
        /// </summary>
        public void AcceptRetrieving()
        {
            BucketLoadingPopStart();
            Task.Factory.StartNew(() =>
            {
                var priorityEvent = _currentEvent;
                _eventController.DoItNowSync(priorityEvent);
                _eventController.SyncEventsBucket(SyncMode.Both);
            });
            BackToRootViewController();
        }

        /// <summary>
        /// Both status handlers simply redraw, whatever status value they receive.
        /// </summary>
        private void OnRequestDataStatusChangeEvent(object sender, StatusesResourceAccessEventArgs arg)
        {
            ShowBucketEvents();
        }

        private void OnRequestItemDataStatusChangeEvent(object sender, StatusesResourceItemAccessEventArgs arg)
        {
            ShowBucketEvents();
        }
    }
}
