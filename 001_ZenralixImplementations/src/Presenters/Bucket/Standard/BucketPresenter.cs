/*
 * Turns the event controller's bucket of events into table rows for display, and keeps a localized
 * message for an empty bucket. The constructor subscribes to resource access status changes. The
 * message reads "being synchronized" until a status change reports Available, then switches to the
 * empty-bucket text. Rows are sorted by start date, the same order BucketService uses when mapping
 * a selected row back to an event.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.Bucket;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Presenters.Bucket.Standard
{
    public class BucketPresenter : IBucketPresenter
    {
        private readonly IEventController _eventController;
        private readonly IL10NProvider _l10NProvider;
        
        private const int EmptySiteId = -1;

        public BucketPresenter(IEventController eventController, IL10NProvider l10NProvider)
        {
            _eventController = eventController;
            _l10NProvider = l10NProvider;

            _eventController.ResourceAccessStatusChangeEvent += OnRequestDataStatusChangeEvent;

            // The initial text assumes synchronization is still in progress until a status event
            // says otherwise.
            EmptyBucketMessage = _l10NProvider.GetStringFor("events_being_synchronized", "Events being synchronized, please wait...");
        }

        public string EmptyBucketMessage { get; set; }

        /// <summary>
        /// The StartDate ordering must stay the same as in BucketService.GetCurTouchedEvent, or a
        /// selected row index would point to a different event.
        /// </summary>
        public IList<IBucketTableItem> PrepareEventViewData()
        {
            return _eventController
                .GetEventsBucket()
                .OrderBy(x => x.StartDate)
                .Select(curEvent =>
                {
                    BucketTableItem newItem = new BucketTableItem
                    (curEvent.Name)
                    {
                        IsPartial = curEvent.CanPartial
                    };
                    // A site id of -1 marks an event without a site, shown with the localized "no
                    // site" text instead of the site name.
                    newItem.SiteName = curEvent.Site.id == EmptySiteId ? _l10NProvider.GetStringFor("no_site", "no site") : curEvent.SiteName;
                    // The date is zero-padded as day/month/year. For example, day 5 of month 3
                    // becomes "05/03/" followed by the four-digit year.
                    newItem.EndDate = $"{curEvent.EndDate.Day:D2}/{curEvent.EndDate.Month:D2}/{curEvent.EndDate.Year:D4}";
                    // The time uses the 0 to 23 Hour value, so 9:05 becomes "09:05".
                    newItem.EndTime = $"{curEvent.EndDate.Hour:D2}:{curEvent.EndDate.Minute:D2}";

                    return newItem;
                })
                .Cast<IBucketTableItem>()
                .ToList();
        }

        private void OnRequestDataStatusChangeEvent(object sender, StatusesResourceAccessEventArgs arg)
        {
            // The message is reset on every status change, so any status other than Available
            // falls back to the synchronizing text.
            EmptyBucketMessage = _l10NProvider.GetStringFor("events_being_synchronized", "Events being synchronized, please wait...");
            if (arg.Value == Statuses.ResourceAccess.Available)
            {
                EmptyBucketMessage = _l10NProvider.GetStringFor("empty_bucket", "No events in the bucket");
            }
        }
    }
}
