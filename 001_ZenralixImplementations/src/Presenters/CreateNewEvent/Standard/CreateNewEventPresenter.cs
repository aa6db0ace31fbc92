/*
 * Backs a create-event form as a fixed table of seven editable rows (activity, site, start and end
 * date-time, start-from day, due day, comments), seeded with defaults built from server time. The
 * view writes text into rows through ChangeTableItemValue and SetChosenSite, and calls
 * UpdateTableSource when the chosen activity may have changed, so the site row can become
 * required. CreateEvent validates the rows in a fixed order and then builds an EventTemplate,
 * resolving the activity name to an id through the parallel name and id lists. It hands the
 * template to the event controller on a background task. Sites and activities are loaded in the
 * constructor; the site list is reloaded whenever the site controller raises its status event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Presenters.CreateNewEvent;
using Zenralix.Interfaces.Presenters.CreateNewEvent.Beans;
using FieldInputType = Zenralix.Interfaces.Presenters.CreateNewEvent.Beans.FieldInputType;

namespace Zenralix.Implementations.Presenters.CreateNewEvent.Standard
{
    public class CreateNewEventPresenter : ICreateNewEventPresenter
    {
        /// <summary>
        /// One logger shared by all instances of the presenter.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CreateNewEventPresenter>();

        /// <summary>
        /// The rows hold dates in en-GB text, so they are read back in en-GB whatever the device's
        /// culture.
        /// </summary>
        private static readonly CultureInfo EnGb = CultureInfo.GetCultureInfo("en-GB");

        /// <summary>
        /// Collaborators are only stored here; all reads of sites, activities and server time go
        /// through them on demand.
        /// </summary>
        private readonly ISlSiteController _siteController;
        private readonly IActivityEventController _activityController;
        private readonly IEventController _eventController;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;

        private readonly IL10NProvider _l10NProvider;

        // ICreateNewEventPresenter
        public Action UpdateTableView { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        /// <summary>
        /// These view callbacks start as ActionStub.NullAction and keep that value until the view
        /// assigns its own handlers.
        /// </summary>
        public Action<string> SearchSite { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        public Action<string> ShowErrorMessage { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        public Action BackToScheduler { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;

        /// <summary>
        /// Replaced as a whole by OnChangeSites, so a caller holding an earlier
        /// SitesForAutocomplete list keeps the old contents.
        /// </summary>
        private IList<AutoCompleteTableItem> _sites;
        /// <summary>
        /// Parallel to _activitiesNames: the id at index i belongs to the name at index i, and only
        /// activities with CanCreate are listed.
        /// </summary>
        private IList<int> _activitiesIds;
        private IList<string> _activitiesNames;
        /// <summary>
        /// Built once and never resized; rows are later found by comparing their localized Header
        /// text, so each header string must be distinct.
        /// </summary>
        private readonly IList<CreateNewEventTableItem> _createNewEventTableItems;

        private readonly string _activityHeader;
        private readonly string _siteHeader;
        private readonly string _startDateHeader;
        private readonly string _endDateHeader;
        private readonly string _startFromHeader;
        private readonly string _dueDateHeader;
        private readonly string _commentsHeader;

        public CreateNewEventPresenter(
            ISlSiteController siteController,
            IActivityEventController activityController,
            IEventController eventController,
            IServerTimeProviderReadOnly serverTimeProvider,
            IL10NProvider l10NProvider)
        {
            _siteController = siteController;
            _activityController = activityController;
            _eventController = eventController;
            _serverTimeProvider = serverTimeProvider;
            _l10NProvider = l10NProvider;

            // The headers must be read before InitCreateNewEventTableItems runs, because that
            // method copies them into the rows and every later lookup matches on them.
            _activityHeader = _l10NProvider.GetStringFor("activity", "Activity");
            _siteHeader = _l10NProvider.GetStringFor("site", "Site");
            _startDateHeader = _l10NProvider.GetStringFor("start_date", "Start date");
            _endDateHeader = _l10NProvider.GetStringFor("end_date", "End date");
            _startFromHeader = _l10NProvider.GetStringFor("start_from", "Start from");
            _dueDateHeader = _l10NProvider.GetStringFor("due_date", "Due date");
            _commentsHeader = _l10NProvider.GetStringFor("comments", "Comments");

            // Subscribing before the first GetSites means a change raised during construction
            // still refreshes _sites.
            _siteController.ResourceAccessStatusChangeEvent += OnChangeSites;

            _sites = GetSites();
            // Must run before the table is used, because validation and
            // UpdateCreateNewEventTableItems call Contains on _activitiesNames, which is null
            // until this runs.
            CalculateActivityData();
            _createNewEventTableItems = InitCreateNewEventTableItems();
        }

        public IList<string> ActivitiesNames
        {
            get
            {
                // The refresh runs on another thread and assigns new list objects, so this call
                // still returns the current, empty list; a later read of the property sees the new
                // one.
                if (_activitiesNames.Count == 0)
                {
                    // Shouldn't happen
                    Task.Factory.StartNew(CalculateActivityData);
                }

                return _activitiesNames;
            }
        }

        public IList<CreateNewEventTableItem> CreateNewEventTableItems => _createNewEventTableItems;
        public IList<AutoCompleteTableItem> SitesForAutocomplete => _sites;

        public void UpdateTableSource()
        {
            Logger.Debug("UpdateTableSource");

            UpdateCreateNewEventTableItems();

            // The table is refreshed only after the site row's edit flag has been recomputed.
            UpdateTableView();
        }

        public void SetChosenSite(int index)
        {
            Logger.Debug($"SetChosenSite {index}");

            // The view passes the Index of an entry in SitesForAutocomplete; an unknown index
            // writes null into the site row.
            var item = _createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_siteHeader));

            if (item != null)
            {
                item.Value = _sites.FirstOrDefault(x => x.Index == index)?.Str;
            }
        }

        public void CreateEvent()
        {
            Logger.Debug("Start CreateEvent");

            // The first failing check has already shown its own message, so nothing more is
            // reported here.
            if (!AllFieldsPromptAndCorrect())
            {
                Logger.Debug("Not all fields are prompt");

                return;
            }

            // The create call runs off the calling thread, and BackToScheduler below runs without
            // waiting for it. A failure is therefore reported through ShowErrorMessage from the
            // background task, after the view has left.
            Task.Factory.StartNew(() =>
            {
                var event_ = CreateTemplateForNewEvent();
                var result = _eventController.CreateEventSync(event_);
                Logger.Debug("CreateEventSync " + result.Status.GetDescription());
                // SyncIsNotGoing counts as a non-error here, just like Success; any other status
                // shows the controller's message or the localized fallback.
                if (result.Status is not (ResourceAccess.Success or ResourceAccess.SyncIsNotGoing))
                {
                    ShowErrorMessage?.Invoke(result.ErrorMessage ??
                                            _l10NProvider.GetStringFor("default_record_creation_error_msg", "An error has occurred. A record is not created"));
                }
            });

            BackToScheduler();
        }

        public void ChangeTableItemValue(int row, string text)
        {
            Logger.Debug($"ChangeTableItemValue: {row} - {text}");

            // Editing the activity row (the only Autocomplete row) clears the chosen site, so a
            // site picked for an earlier activity is not kept. Any row value is still written
            // below, so row must be a valid index even when the first test is false.
            if (row < _createNewEventTableItems.Count && _createNewEventTableItems[row].FieldType == FieldInputType.Autocomplete)
            {
                var item = _createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_siteHeader));
                if (item != null)
                {
                    item.Value = string.Empty;
                }
            }

            _createNewEventTableItems[row].Value = text;
        }

        // Private

        private void UpdateCreateNewEventTableItems()
        {
            // Nothing changes unless the activity row holds one of the listed names; free text
            // typed into that row leaves the site row's edit flag as it was.
            if (_createNewEventTableItems.Count == 0 ||
                !_activitiesNames.Contains(_createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_activityHeader))?.Value))
            {
                return;
            }

            // Takes the first row, which InitCreateNewEventTableItems places as the activity row;
            // the check above has already confirmed its value is in the list.
            var index = _activitiesNames.IndexOf(_createNewEventTableItems
                .FirstOrDefault()
                ?.Value);
            var activity = _activityController.GetActivityEventsBy(_activitiesIds[index]);

            var item = _createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_siteHeader));

            if (item != null)
            {
                // The site row becomes editable, and thus required by validation, only when the
                // chosen activity needs a site.
                item.CanEdit = activity.RequiredSite;
            }
        }

        private void CalculateActivityData()
        {
            // New lists are created rather than cleared, so a caller holding the previous lists
            // keeps the old contents.
            _activitiesNames = new List<string>();
            _activitiesIds = new List<int>();

            var activities = _activityController.GetActivityEvents();

            if (activities.Count > 0)
            {
                foreach (var head in activities)
                {
                    if (!head.CanCreate)
                    {
                        continue;
                    }
                    _activitiesNames.Add(head.Name);
                    _activitiesIds.Add(head.Id);
                }
            }
            else
            {
                // With no activities cached, a sync is requested and the lists stay empty;
                // ActivitiesNames retries this method when it finds them empty.
                _activityController.SyncActivityEvents();
            }
        }

        private IList<CreateNewEventTableItem> InitCreateNewEventTableItems()
        {
            var eventItems = new List<CreateNewEventTableItem>()
            {
                new CreateNewEventTableItem()
                {
                    // Defaults come from server time in en-GB: "g" gives date with short time and
                    // "d" gives date only. For a server time of 09:15, start is today 09:15, end
                    // is today 10:15, and start-from and due date are today's date.
                    Header = _activityHeader,
                    Value = string.Empty,
                    FieldType = FieldInputType.Autocomplete,
                    CanEdit = true,
                },

                new CreateNewEventTableItem()
                {
                    Header = _siteHeader,
                    Value = string.Empty,
                    FieldType = FieldInputType.AutocompleteInfo,
                    CanEdit = false,
                },
                new CreateNewEventTableItem()
                {
                    Header = _startDateHeader,
                    Value = _serverTimeProvider.CurrentTime.ToString("g", CultureInfo.GetCultureInfo("en-GB")),
                    FieldType = FieldInputType.Date,
                    CanEdit = true,
                },
                new CreateNewEventTableItem()
                {
                    Header = _endDateHeader,
                    Value = _serverTimeProvider.CurrentTime.AddHours(1).ToString("g", CultureInfo.GetCultureInfo("en-GB")),
                    FieldType = FieldInputType.Date,
                    CanEdit = true,
                },
                new CreateNewEventTableItem()
                {
                    Header = _startFromHeader,
                    Value = _serverTimeProvider.CurrentTime.ToString("d", CultureInfo.GetCultureInfo("en-GB")),
                    FieldType = FieldInputType.Day,
                    CanEdit = true,
                },
                new CreateNewEventTableItem()
                {
                    Header = _dueDateHeader,
                    Value = _serverTimeProvider.CurrentTime.ToString("d", CultureInfo.GetCultureInfo("en-GB")),
                    FieldType = FieldInputType.Day,
                    CanEdit = true,
                },
                new CreateNewEventTableItem()
                {
                    Header = _commentsHeader,
                    Value = string.Empty,
                    FieldType = FieldInputType.Text,
                    CanEdit = true,
                },
            };

            return eventItems;
        }

        private IList<AutoCompleteTableItem> GetSites()
        {
            // Each site's Name, Info and Id go into the autocomplete entry; SetChosenSite and
            // CreateTemplateForNewEvent read entries back by Index and Str.
            var sites = _siteController
                .GetSlSites()
                .Select(item => new AutoCompleteTableItem(item.Name, item.Info, item.Id))
                .ToList();

            return sites;
        }

        private void OnChangeSites(object sender, StatusesResourceAccessEventArgs args)
        {
            // The event arguments are ignored; any status change reloads the whole list.
            _sites = GetSites();
        }

        private bool AllFieldsPromptAndCorrect()
        {
            // A null or typed value not found among the creatable activity names fails here.
            if (!_activitiesNames.Contains(_createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_activityHeader))?.Value))
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("select_activity", "Please select Activity"));
                return false;
            }

            // An empty site is an error only when the chosen activity made the site row editable.
            if (_createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_siteHeader))?.CanEdit == true &&
                string.IsNullOrEmpty(_createNewEventTableItems.FirstOrDefault(x => x.Header.Equals(_siteHeader))?.Value))
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("select_site", "Please select Site"));
                return false;
            }

            // A row value that cannot be parsed as en-GB text throws a FormatException from
            // Convert.ToDateTime; a null value converts to DateTime.MinValue.
            var startTime =
                Convert.ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_startDateHeader))?.Value, EnGb);
            // Compares against midnight of the server's current day, so any time earlier today is
            // accepted but yesterday is not.
            if (startTime.Ticks - _serverTimeProvider.CurrentTime.Date.Ticks < 0)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("start_date_earlier_today", "Start date can’t be earlier than today"));
                return false;
            }

            var endTime =
                Convert.ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_endDateHeader))?.Value, EnGb);
            // Full date-times are compared: start 14:00 and end 13:00 on the same day gives a
            // negative difference and fails.
            if (endTime.Ticks - startTime.Ticks < 0)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("end_date_earlier_start_date", "End date can’t be earlier than Start date"));
                return false;
            }

            var dueDate =
                Convert.ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_dueDateHeader))?.Value, EnGb);
            // Only the calendar days are compared, so a due date on the same day as the end passes
            // whatever the end's time.
            if (dueDate.Date.Ticks - endTime.Date.Ticks < 0)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("end_date_later_due_date", "End date can’t be later than Due date"));
                return false;
            }

            var fromDate =
                Convert.ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_startFromHeader))?.Value, EnGb);
            // The start-from day may equal the end's day but not follow it.
            if (endTime.Date.Ticks - fromDate.Date.Ticks < 0)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("start_from_later_end_date", "Start from can’t be later than End date"));
                return false;
            }

            // Due date, a date-only value at midnight, is compared with the start's day; a due
            // date on the start's day gives zero and passes.
            if (dueDate.Ticks - startTime.Date.Ticks < 0)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("due_date_earlier_start_date", "Due date can’t be earlier than Start date"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called only after AllFieldsPromptAndCorrect has passed, so a listed activity is chosen
        /// when this runs.
        /// </summary>
        private EventTemplate CreateTemplateForNewEvent()
        {
            var template = new EventTemplate();

            // ID
            var index = _activitiesNames.IndexOf(_createNewEventTableItems
                .FirstOrDefault(x => x.Header.Equals(_activityHeader))
                ?.Value);
            // The id comes from the parallel list at the same index as the name, and the activity
            // is fetched again to read RequiredSite.
            var activity = _activityController.GetActivityEventsBy(_activitiesIds[index]);
            template.ActivityId = activity.Id;

            if (activity.RequiredSite)
            {
                // The site row's text is matched against each entry's Str; with no match, or when
                // the activity needs no site, SiteId stays at 0 or its default.
                template.SiteId = _sites.FirstOrDefault(x => x.Str.Equals(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_siteHeader))
                    ?.Value))?.Index ?? 0;
            }

            // Dates are parsed again from the row text with the same en-GB culture the validation
            // used, so the values sent match those that were checked.
            template.StartFromDate = Convert
                .ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_startFromHeader))?.Value, EnGb);
            template.EndTime = Convert
                .ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_endDateHeader))?.Value, EnGb);
            template.StartTime = Convert
                .ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_startDateHeader))?.Value, EnGb);
            template.DueDate = Convert
                .ToDateTime(_createNewEventTableItems.FirstOrDefault(y => y.Header.Equals(_dueDateHeader))?.Value, EnGb);

            return template;
        }
    }
}
