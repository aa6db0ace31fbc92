/*
 * Drives a calendar week view by wiring callbacks into presenters taken from the app's dependency
 * container, turning the calendar events they deliver into WeekView events, and relaying
 * navigation requests to the page. InitializePresenters attaches delegates and event handlers, and
 * RequestData then asks the calendar presenter to build data for InitDate. Results come back
 * through presenter events, possibly off the UI thread, so bound properties are set through
 * MainThread. Action groups from the presenter are kept in a field and matched later when a menu
 * action is invoked. ResetPresenters swaps every delegate for a no-op and detaches the handlers,
 * so later presenter callbacks no longer reach this instance.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Behaviors;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters;
using Zenralix.Interfaces.Presenters.CalendarPresenters;
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans;
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans.EventsArgs;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;
using Streamline.Messages;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using Streamline.Presentation.UI.Implementations;
using static Zenralix.Interfaces.Components.Logger.LoggerFactoryWrapper;
using static Streamline.Presentation.Services.SpinnerService;

namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// ViewModel for the calendar view that displays calendar events in a week view format.
/// </summary>
public partial class CalendarViewModel : ObservableObject
{
    #region Constants

    /// <summary>
    /// Shown with the spinner when the localization provider has no "please_wait" string or is
    /// missing.
    /// </summary>
    private const string DefaultLoadingMessage = "Please wait...";
    
    /// <summary>
    /// Action ID for the Select Date action.
    /// </summary>
    private const int SelectDateActionId = -12345;

    #endregion

    #region Fields

    /// <summary>
    /// One logger shared by all instances of this view model.
    /// </summary>
    private static readonly IAppLogger LoggerInstance = GetLogger<CalendarViewModel>();

    /// <summary>
    /// Stored at construction and passed unchanged to RequestToBuildViewData on every request.
    /// </summary>
    private readonly int _coId;
    private readonly int _viewId;
    private readonly IDateTimePickerService? _dateTimePickerService;

    /// <summary>
    /// Replaced as a whole on each ActionItemsGroupsEvent. HandleActionInvokedAsync searches it to
    /// match a menu action id, and it starts empty so an early call finds nothing.
    /// </summary>
    private IList<CustomActionPresenterItemsGroup> _actions = new List<CustomActionPresenterItemsGroup>();
    /// <summary>
    /// Replaced by each LegendItemsEvent and exposed through LegendGroups. It starts empty, so the
    /// legend icon stays hidden until groups arrive.
    /// </summary>
    private IList<LegendGroup> _legendGroups = new List<LegendGroup>();

    #endregion

    #region Properties

    /// <summary>
    /// Gets the DI container.
    /// </summary>
    private static IDependencyInjection? DiContainer => MauiProgram.Container;

    /// <summary>
    /// Gets the calendar presenter.
    /// </summary>
    private ICalendarPresenter? CalendarPresenter => DiContainer?.Get<ICalendarPresenter>();

    /// <summary>
    /// Gets the custom view actions presenter.
    /// </summary>
    private ICustomViewActionsPresenter? CustomViewActionsPresenter => DiContainer?.Get<ICustomViewActionsPresenter>();

    /// <summary>
    /// Gets the JS background actions presenter.
    /// </summary>
    private IJsBgActionsPresenter? JsBgActionsPresenter => DiContainer?.Get<IJsBgActionsPresenter>();

    /// <summary>
    /// Gets the localization provider.
    /// </summary>
    private IL10NProvider? L10NProvider => DiContainer?.Get<IL10NProvider>();

    /// <summary>
    /// Gets the legend groups.
    /// </summary>
    public IList<LegendGroup> LegendGroups => _legendGroups;

    /// <summary>
    /// Gets or sets the initial date for the calendar.
    /// </summary>
    [ObservableProperty]
    private DateTime _initDate;

    /// <summary>
    /// Gets or sets the number of days to display.
    /// </summary>
    [ObservableProperty]
    private int _numOfDays = 7;

    /// <summary>
    /// Gets or sets the events source for the WeekView.
    /// </summary>
    [ObservableProperty]
    private IEnumerable<WeekViewEvent> _eventsSource = new List<WeekViewEvent>();

    /// <summary>
    /// Gets or sets the month/year text displayed in the header.
    /// </summary>
    [ObservableProperty]
    private string _monthYearText = string.Empty;

    /// <summary>
    /// Gets or sets the current mode text displayed on the mode button.
    /// </summary>
    [ObservableProperty]
    private string _currentModeText = "Week";

    /// <summary>
    /// Gets or sets whether the legend icon is visible.
    /// </summary>
    [ObservableProperty]
    private bool _isLegendIconVisible;

    /// <summary>
    /// Gets or sets the navigation title.
    /// </summary>
    [ObservableProperty]
    private string _navigationTitle = "Calendar";

    /// <summary>
    /// Gets or sets the navigation subtitle.
    /// </summary>
    [ObservableProperty]
    private string _navigationSubtitle = string.Empty;

    /// <summary>
    /// Gets or sets the navigation actions.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<NavigationActionItem> _navigationActions = Array.Empty<NavigationActionItem>();

    #endregion

    #region Events

    /// <summary>
    /// Event raised when a grid view needs to be opened.
    /// </summary>
    public event Action<int, int, string, IDictionary<string, object>?, AccessMode>? OpenGridViewRequested;

    /// <summary>
    /// Event raised when a map CO2 view needs to be opened.
    /// </summary>
    public event Action<int, int, int, int, int>? OpenMapCo2Requested;

    /// <summary>
    /// Event raised when an alert needs to be shown.
    /// </summary>
    public event Func<string, string, string, Task>? ShowAlertRequested;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="CalendarViewModel"/> class.
    /// </summary>
    /// <param name="coId">The Co Id.</param>
    /// <param name="viewId">The View Id.</param>
    /// <param name="dateTimePickerService">The date time picker service.</param>
    public CalendarViewModel(int coId, int viewId, IDateTimePickerService? dateTimePickerService = null)
    {
        // Only the two ids and the optional picker service are stored. Presenters are not touched
        // until InitializePresenters runs.
        _coId = coId;
        _viewId = viewId;
        // Data is requested for today unless a date is picked later.
        InitDate = DateTime.Today;
        _dateTimePickerService = dateTimePickerService;
    }

    #endregion
       #region Public Methods

    /// <summary>
    /// Initializes the presenters.
    /// </summary>
    public void InitializePresenters()
    {
        // Must run before RequestData, because the calendar data, legend and action results reach
        // this view model only through the handlers attached here.
        InitJsBgActionsPresenter();
        InitViewActionsPresenter();
        InitCalendarPresenter();
    }

    /// <summary>
    /// Resets the presenters.
    /// </summary>
    public void ResetPresenters()
    {
        // The spinner is hidden first so that a spinner shown by a pending request does not stay
        // on screen once the callbacks below become no-ops.
        SpinnerService.Instance.HideSpinner();

        ResetViewActionsPresenter();

        // Each presenter property asks the container again. The -= lines detach only if the
        // container returns the same instance that InitCalendarPresenter wired.
        if (CalendarPresenter != null)
        {
            // Assigning no-ops instead of null lets the presenter keep calling these delegates
            // without reaching this view model.
            CalendarPresenter.ShowSpinner = () => { };
            CalendarPresenter.HideSpinner = () => { };
            CalendarPresenter.OpenForm = (_, _, _, _) => { };
            CalendarPresenter.OpenView = (_, _, _) => { };
            CalendarPresenter.OpenMapView = (_, _, _, _, _, _, _) => { };
            CalendarPresenter.ShowErrorMessage = _ => { };
            CalendarPresenter.UpdateTitle = (_, _) => { };
            CalendarPresenter.ConfirmModel = (_, _, _, _) => { };
            CalendarPresenter.ConfirmDate = (_, _, _, _) => { };

            // Detaching the handlers stops new data, legend and action events from updating this
            // instance's bindings.
            CalendarPresenter.NewDataEvent -= OnNewData;
            CalendarPresenter.LegendItemsEvent -= OnLegendItemsEvent;
            CalendarPresenter.ActionItemsGroupsEvent -= OnCompleteCustomViewActionsDataEvent;
        }

        JsBgActionsPresenter?.ResetActions();
    }

    private void ResetViewActionsPresenter()
    {
        if (CustomViewActionsPresenter == null)
            return;

        // Mirrors InitViewActionsPresenter, with each delegate set to a no-op.
        CustomViewActionsPresenter.ShowLoadSpinner = () => { };
        CustomViewActionsPresenter.HideSpinner = () => { };
        CustomViewActionsPresenter.OpenForm = (_, _, _, _) => { };
        CustomViewActionsPresenter.OpenFormPopup = (_, _, _, _, _) => { };
        CustomViewActionsPresenter.OpenMapView = (_, _, _, _, _, _, _) => { };
        CustomViewActionsPresenter.OpenMapCo2View = (_, _, _, _, _) => { };
        CustomViewActionsPresenter.OpenView = (_, _, _) => { };
        CustomViewActionsPresenter.ReloadView = () => { };
        CustomViewActionsPresenter.ShowLockMessage = _ => { };
        CustomViewActionsPresenter.ShowMessage = (_, _) => { };

        CustomViewActionsPresenter.CompleteCustomViewActionsDataEvent -= OnCustomViewActionsCompleted;
    }

    #endregion

        #region Public Methods
    /// <summary>
    /// Requests data from the presenter.
    /// </summary>
    public void RequestData()
    {
        // The presenter answers through NewDataEvent, so EventsSource changes later, not here.
        CalendarPresenter?.RequestToBuildViewData(_coId, _viewId, InitDate);
        // Reads the day count the presenter keeps for this view, falling back to 7 when there is
        // no presenter. The mode text is then derived from it.
        NumOfDays = CalendarPresenter?.NumOfDays ?? 7;
        CurrentModeText = GetModeBtnTitle(NumOfDays);
    }

    #endregion

    #region Private Methods - Presenter Initialization
    /// <summary>
    /// Without a JS presenter nothing is wired. Forms and views opened from scripts go to the same
    /// navigation paths as presenter-opened ones.
    /// </summary>
    private void InitJsBgActionsPresenter()
    {
        if (JsBgActionsPresenter == null) return;

        JsBgActionsPresenter.OpenForm = OpenFormFromJs;
        JsBgActionsPresenter.OpenView = OpenViewFromJs;
    }

    private void InitViewActionsPresenter()
    {
        // A missing presenter is logged as an error, and the calendar still works without custom
        // actions.
        if (CustomViewActionsPresenter == null)
        {
            LoggerInstance.Error("CustomViewActionsPresenter is null — skipping init");
            return;
        }

        // The please-wait text is looked up each time the spinner is shown, not once at init.
        CustomViewActionsPresenter.ShowLoadSpinner = () => SpinnerService.Instance.ShowSpinner(GetLocalizedString("please_wait", DefaultLoadingMessage));
        CustomViewActionsPresenter.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        CustomViewActionsPresenter.OpenForm = OpenForm;
        CustomViewActionsPresenter.OpenFormPopup = (coId, ciId, viewId, instance, readOnly) =>
        {
            LoggerInstance.Warn($"OpenFormPopup not implemented from CalendarPage: coId={coId}, ciId={ciId}");
            ToastService.ShowInfoAsync("Form popup is not yet supported here");
        };
        CustomViewActionsPresenter.OpenMapView = OpenMapView;
        // The event is raised on the main thread, so page handlers can navigate directly.
        CustomViewActionsPresenter.OpenMapCo2View = (coId, viewId, embeddedCoId, recordId, formId) =>
        {
            MainThread.BeginInvokeOnMainThread(() => OpenMapCo2Requested?.Invoke(coId, viewId, embeddedCoId, recordId, formId));
        };
        CustomViewActionsPresenter.OpenView = OpenView;
        CustomViewActionsPresenter.ReloadView = () =>
        {
            LoggerInstance.Warn("ReloadView not implemented from CalendarPage");
            ToastService.ShowInfoAsync("Reload view is not yet supported here");
        };
        CustomViewActionsPresenter.ShowLockMessage = (string msg) =>
        {
            // The alert task is not awaited. Only an exception already present on the task when
            // Handle runs is logged and marked handled.
            ShowErrorMessageAsync(msg).Exception?.Handle(ex =>
            {
                LoggerInstance.Error("Error showing lock message", ex);
                return true;
            });
        };
        CustomViewActionsPresenter.ShowMessage = (message, type) =>
        {
            LoggerInstance.Info($"ShowMessage: {message}, type={type}");

            // The presenter sends the message type as a string, which is mapped to MessageType by
            // its description before the toast is shown.
            var messageType = type.GetValueFromDescription<MessageType>();

            MainThread.BeginInvokeOnMainThread(() => ToastService.ShowAsync(message, messageType));
        };
        CustomViewActionsPresenter.CompleteCustomViewActionsDataEvent += OnCustomViewActionsCompleted;
    }

    private async Task ShowErrorMessageAsync(string message)
    {
        // With no ShowAlertRequested subscriber the lambda returns a completed task, so the await
        // finishes without showing anything. A null message becomes an empty string.
        await MainThread.InvokeOnMainThreadAsync(() =>
            ShowAlertRequested?.Invoke(
                GetLocalizedString("error", "Error"),
                message ?? string.Empty,
                GetLocalizedString("ok", "Ok")
            ) ?? Task.CompletedTask);
    }

    private string GetLocalizedString(string key, string defaultMessage)
    {
        // Falls back to defaultMessage both when no provider is registered and when the provider
        // returns null.
        return L10NProvider?.GetStringFor(key, defaultMessage) ?? defaultMessage;
    }

    /// <summary>
    /// Binds the calendar presenter's UI callbacks to spinner, navigation, dialog and title
    /// handling, then subscribes to its data events. It returns early with no logging when the
    /// presenter is missing.
    /// </summary>
    private void InitCalendarPresenter()
    {
        if (CalendarPresenter == null)
            return;

        CalendarPresenter.ShowSpinner = () =>
            SpinnerService.Instance.ShowSpinner(GetLocalizedString("please_wait", DefaultLoadingMessage));
        CalendarPresenter.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        CalendarPresenter.OpenForm = OpenForm;
        CalendarPresenter.OpenView = OpenView;
        CalendarPresenter.OpenMapView = OpenMapView;
        // The error is always logged, but the alert is shown only when an application main page
        // exists.
        CalendarPresenter.ShowErrorMessage = (msg) =>
        {
            LoggerInstance.Error($"ShowErrorMessage: {msg}");
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                        GetLocalizedString("error", "Error"),
                        msg,
                        GetLocalizedString("ok", "Ok"));
                }
            });
        };
        // Null values fall back to the same defaults as the NavigationTitle and NavigationSubtitle
        // fields, "Calendar" and empty.
        CalendarPresenter.UpdateTitle = (title, subtitle) =>
        {
            LoggerInstance.Info($"UpdateTitle: {title}, {subtitle}");
            MainThread.BeginInvokeOnMainThread(() =>
            {
                NavigationTitle = title ?? "Calendar";
                NavigationSubtitle = subtitle ?? string.Empty;
            });
        };
        // Shows an action sheet of model names. A null or empty list returns at once and the
        // callback is never invoked.
        CalendarPresenter.ConfirmModel = async (title, models, date, onModelSelected) =>
        {
            LoggerInstance.Info($"ConfirmModel: {title}, models.Count={models?.Count}");

            if (models == null || models.Count == 0)
                return;

            var modelNames = models.Select(m => m.Name).ToArray();
            var cancelButton = GetLocalizedString("cancel", "Cancel");

            var result = await MainThread.InvokeOnMainThreadAsync(async () =>
                await Microsoft.Maui.Controls.Application.Current?.MainPage?.DisplayActionSheet(
                    title, cancelButton, null, modelNames)!);

            // A dismissed sheet gives a blank result or the cancel label, and either one skips the
            // callback.
            if (string.IsNullOrWhiteSpace(result) || result == cancelButton)
                return;

            // Matches by display name, so when two models share a name the first one in the list
            // is passed back.
            var selected = models.FirstOrDefault(m => m.Name == result);
            if (selected is not null)
                onModelSelected?.Invoke(selected.CoId, date);
        };
        // Lets the user adjust the time for the given date. The callback receives the coId
        // unchanged with the picked value, and a missing service or a cancelled picker means no
        // callback.
        CalendarPresenter.ConfirmDate = async (title, coId, date, onDateSelected) =>
        {
            LoggerInstance.Info($"ConfirmDate: {title}, coId={coId}, date={date}");

            if (_dateTimePickerService == null)
            {
                LoggerInstance.Warn("DateTimePickerService is not available");
                return;
            }

            var selectedDate = await _dateTimePickerService.ShowTimePickerAsync(title, date);
            if (selectedDate.HasValue)
            {
                onDateSelected?.Invoke(coId, selectedDate.Value);
            }
        };

        // These handlers are what bring presenter results into EventsSource, LegendGroups and
        // NavigationActions.
        CalendarPresenter.NewDataEvent += OnNewData;
        CalendarPresenter.LegendItemsEvent += OnLegendItemsEvent;
        CalendarPresenter.ActionItemsGroupsEvent += OnCompleteCustomViewActionsDataEvent;
    }
    #endregion

    #region Private Methods - Event Handlers

    /// <summary>
    /// Splits events that span days into per-day segments, flattens them into one list and replaces
    /// EventsSource as a whole on the main thread. The spinner is hidden in the same main-thread
    /// step.
    /// </summary>
    private void OnNewData(object sender, CalendarEventArgs args)
    {
        LoggerInstance.Debug($"OnNewData: received {args.Value.Count} events");
        
        var intraEvents = GetIntraEventsByDate(args.Value);

        var weekViewEvents = new List<WeekViewEvent>();
        foreach (var dateEvents in intraEvents)
        {
            foreach (var evt in dateEvents.Value)
            {
                weekViewEvents.Add(evt);
            }
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            EventsSource = weekViewEvents;
            SpinnerService.Instance.HideSpinner();
        });
    }

    private void OnLegendItemsEvent(object sender, LegendGroupsEventArgs args)
    {
        LoggerInstance.Debug($"OnLegendItemsEvent: received {args.Value.Count} groups");
        
        // Stored on the calling thread so LegendGroups already returns the new groups. Only the
        // bound visibility flag is set on the main thread.
        _legendGroups = args.Value;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IsLegendIconVisible = _legendGroups.Count > 0;
        });
    }

    /// <summary>
    /// Keeps the action groups for HandleActionInvokedAsync and rebuilds the menu from them. The
    /// Select Date entry is always included, even when no groups arrive.
    /// </summary>
    private void OnCompleteCustomViewActionsDataEvent(object sender, ActionPresenterItemsGroupsEventArgs args)
    {
        LoggerInstance.Debug($"OnCompleteCustomViewActionsDataEvent: received {args.Value.Count} action groups");

        _actions = args.Value;
        
        MainThread.BeginInvokeOnMainThread(() =>
        {
            NavigationActions = ConvertActionsToNavigationItems(_actions);
        });
    }

    /// <summary>
    /// Only logs. The action list used for the menu comes from the calendar presenter's
    /// ActionItemsGroupsEvent, not from this event.
    /// </summary>
    private void OnCustomViewActionsCompleted(object sender, CustomActionPresenterItemArgs args)
    {
        LoggerInstance.Debug($"OnCustomViewActionsCompleted: {args.Value.Count} actions from CustomViewActionsPresenter");
    }

    /// <summary>
    /// Handles a navigation action invocation (e.g. from the ellipsis menu).
    /// </summary>
    /// <param name="actionId">The action ID of the invoked action.</param>
    public async Task HandleActionInvokedAsync(int actionId)
    {
        LoggerInstance.Info($"HandleActionInvokedAsync: actionId={actionId}");

        // The synthetic Select Date id is handled before the custom groups are searched, so it
        // takes precedence over any custom action that has the same id.
        if (actionId == SelectDateActionId)
        {
            await HandleSelectDateActionAsync();
            return;
        }

        // Groups are searched in order and the first item with a matching id wins. An id that
        // matches nothing does nothing.
        foreach (var group in _actions)
        {
            var actionItem = group.Items.FirstOrDefault(item => item.Id == actionId);
            if (actionItem != null)
            {
                InvokeCustomAction(actionItem, group);
                return;
            }
        }
    }

    /// <summary>
    /// Handles the date selection from the date picker.
    /// </summary>
    /// <param name="selectedDate">The selected date.</param>
    public void OnDateSelected(DateTime selectedDate)
    {
        LoggerInstance.Info($"OnDateSelected: {selectedDate:yyyy-MM-dd}");
        // InitDate is set before RequestData so that the presenter builds data around the new
        // date.
        InitDate = selectedDate;
        RequestData();
    }

    /// <summary>
    /// Handles tapping on free space (calendar day).
    /// </summary>
    /// <param name="dateTime">The date and time of the tap.</param>
    public void HandleTapFreeSpace(DateTime dateTime)
    {
        LoggerInstance.Info($"HandleTapFreeSpace: {dateTime}");
        // The presenter decides what a tap on an empty slot does, such as offering model or date
        // choices through ConfirmModel and ConfirmDate.
        CalendarPresenter?.OnTapFreeSpace(dateTime);
    }

    /// <summary>
    /// Handles selection of an event in the week view.
    /// </summary>
    /// <param name="weekViewEvent">The event that was selected.</param>
    public void HandleEventSelected(WeekViewEvent weekViewEvent)
    {
        // Only segments built from a CalendarEvent react. ToWeekViewEvent always stores the
        // CalendarEvent as Source, so the cast below holds.
        if (weekViewEvent.Source is not CalendarEvent)
            return;
            
        var evt = (CalendarEvent)weekViewEvent.Source;
        // In day mode a tap opens the event's form. In any wider mode it zooms to the event's
        // start day in day mode instead.
        if (NumOfDays == 1)
        {
            OpenForm(evt.CoId, evt.Id, _viewId, null);
        }
        else
        {
            // Unlike ChangeMode, this leaves the presenter's NumOfDays and the loaded data
            // unchanged. A later RequestData sets NumOfDays back from the presenter.
            InitDate = weekViewEvent.StartDate.Date;
            NumOfDays = 1;
            CurrentModeText = GetModeBtnTitle(NumOfDays);
        }
    }

    /// <summary>
    /// Shows the given number of days from now on; the presenter keeps it for this view.
    /// </summary>
    public void ChangeMode(int numOfDays)
    {
        // The new count goes to the presenter too, so the next RequestData reads the same count
        // back.
        NumOfDays = numOfDays;
        CurrentModeText = GetModeBtnTitle(numOfDays);
        if (CalendarPresenter != null)
            CalendarPresenter.NumOfDays = numOfDays;
    }

    /// <summary>
    /// Gets the mode button title based on the number of days.
    /// </summary>
    /// <param name="numOfDays">The number of days.</param>
    /// <returns>The localized mode button title.</returns>
    public string GetModeBtnTitle(int numOfDays)
    {
        // Only 1 and 3 have their own titles. Every other value, including 7, 0 and negatives,
        // shows the week title.
        return numOfDays switch
        {
            1 => L10NProvider?.GetStringFor("day", "Day") ?? "Day",
            3 => L10NProvider?.GetStringFor("three_day", "3-day") ?? "3-day",
            _ => L10NProvider?.GetStringFor("week", "Week") ?? "Week"
        };
    }

    #endregion

    #region Private Methods - Event Processing

    /// <summary>
    /// Returns segments keyed by calendar day. A same-day event gives one unchanged segment, and an
    /// event covering N day boundaries gives N+1 segments.
    /// </summary>
    private Dictionary<DateTime, IList<WeekViewEvent>> GetIntraEventsByDate(IList<CalendarEvent> events)
    {
        var eventsDictionary = new Dictionary<DateTime, IList<WeekViewEvent>>();

        foreach (var evt in events)
        {
            var startDate = evt.StartDate.Date;
            var endDate = evt.EndDate.Date;
            // Counts day boundaries, not hours. From day D 14:00 to day D+2 09:00 the dates differ
            // by 2, so three segments are made. If EndDate is on an earlier day than StartDate the
            // count is negative and the loop adds nothing.
            var totalDays = (int)(endDate - startDate).TotalDays;

            if (totalDays == 0)
            {
                AddEventTo(eventsDictionary, startDate, ToWeekViewEvent(evt));
                continue;
            }

            for (int dayIndex = 0; dayIndex <= totalDays; dayIndex++)
            {
                var dayDate = startDate.AddDays(dayIndex);
                var intraEvent = ToWeekViewEvent(evt);

                // The first segment keeps the title and the real start, and its intra end is
                // midnight after the start day. In the example it ends at D+1 00:00.
                if (dayIndex == 0)
                {
                    intraEvent = new WeekViewEvent(
                        intraEvent.Id,
                        intraEvent.Title,
                        intraEvent.StartDate,
                        intraEvent.EndDate,
                        intraEvent.BackgroundColor,
                        intraEvent.BorderColor,
                        intraEvent.BorderWidth,
                        intraEvent.SideColor,
                        intraEvent.TextColor,
                        intraEvent.Source)
                    {
                        IntraEndDate = dayDate.AddHours(24)
                    };
                }
                else
                {
                    // Later segments get an empty title and start at their own midnight. The last
                    // one ends at the real end, D+2 09:00 in the example, and any middle day ends
                    // at 23:59, D+1 23:59 in the example.
                    var intraEndDate = dayIndex == totalDays ? evt.EndDate : dayDate.AddHours(23).AddMinutes(59);
                    intraEvent = new WeekViewEvent(
                        intraEvent.Id,
                        string.Empty,
                        intraEvent.StartDate,
                        intraEvent.EndDate,
                        intraEvent.BackgroundColor,
                        intraEvent.BorderColor,
                        intraEvent.BorderWidth,
                        intraEvent.SideColor,
                        intraEvent.TextColor,
                        intraEvent.Source)
                    {
                        IntraStartDate = dayDate,
                        IntraEndDate = intraEndDate
                    };
                }

                // Each segment keeps the full StartDate and EndDate and the same Id and Source, so
                // selecting any segment resolves to the same CalendarEvent.
                AddEventTo(eventsDictionary, dayDate, intraEvent);
            }
        }

        return eventsDictionary;
    }

    private static WeekViewEvent ToWeekViewEvent(CalendarEvent evt)
    {
        // The numeric id becomes a string, the text color is fixed to black, and the original
        // CalendarEvent is kept as Source for HandleEventSelected.
        return new WeekViewEvent(
            evt.Id.ToString(),
            evt.Title,
            evt.StartDate,
            evt.EndDate,
            evt.BgColor,
            evt.BorderColor,
            evt.BorderWidth,
            evt.SideColor,
            "#000000",
            evt);
    }

    private static void AddEventTo(Dictionary<DateTime, IList<WeekViewEvent>> dictionary, DateTime keyDate, WeekViewEvent evt)
    {
        // Appends to the list for an existing day or starts a new one, so several events on one
        // day share a key.
        if (dictionary.TryGetValue(keyDate, out var list))
        {
            list.Add(evt);
        }
        else
        {
            dictionary.Add(keyDate, new List<WeekViewEvent> { evt });
        }
    }

    #endregion
        #region Private Methods - Action Handling

    private IReadOnlyList<NavigationActionItem> ConvertActionsToNavigationItems(IList<CustomActionPresenterItemsGroup> actions)
    {
        // Select Date is always the first entry, followed by every custom action in group and item
        // order. Group boundaries are dropped, and all entries are enabled.
        var navigationItems = new List<NavigationActionItem>
        {
            new NavigationActionItem
            {
                Id = SelectDateActionId,
                Icon = "ic_select_date.png",
                Title = "Select Date",
                IsEnabled = true
            }
        };

        foreach (var group in actions)
        {
            foreach (var action in group.Items)
            {
                navigationItems.Add(new NavigationActionItem
                {
                    Id = action.Id,
                    Title = action.Name,
                    Icon = IconHelper.GetIconName(action.Type),
                    IsEnabled = true
                });
            }
        }

        return navigationItems;
    }

    private void InvokeCustomAction(CustomActionPresenterItem actionItem, CustomActionPresenterItemsGroup? actionsGroup)
    {
        // Items without a click handler are ignored.
        if (actionItem?.CustomActionClick == null) return;

        // The context passed in is the main view with no instance. A missing group gives -1 for
        // CoId and ViewId.
        actionItem.CustomActionClick(new CustomActionPresenterItemParams
        {
            ActionId = actionItem.Id,
            CoId = actionsGroup?.CoId ?? -1,
            CiId = null,
            ViewId = actionsGroup?.ViewId ?? -1,
            ViewMode = new CustomActionViewMode { MainView = true }
        });
    }

    /// <summary>
    /// The picker opens on the current InitDate. Cancelling leaves the date and data unchanged, and
    /// picking a date reloads through OnDateSelected.
    /// </summary>
    private async Task HandleSelectDateActionAsync()
    {
        if (_dateTimePickerService == null)
        {
            LoggerInstance.Warn("DateTimePickerService is not available");
            return;
        }

        var selectedDate = await _dateTimePickerService.ShowDatePickerAsync("Select Date", InitDate);
        if (selectedDate.HasValue)
        {
            OnDateSelected(selectedDate.Value);
        }
    }

    private void OnTimeSelected(DateTime selectedDateTime)
    {
        LoggerInstance.Debug($"On tap free space with date: {selectedDateTime:yyyy-MM-dd HH:mm}");
        // Sends the picked date and time to the presenter the same way a free-space tap does.
        CalendarPresenter?.OnTapFreeSpace(selectedDateTime);
    }

    private void OpenForm(int coId, int ciId, int viewId, CustomInstance? instance)
    {
        LoggerInstance.Info($"OpenForm: coId={coId}, ciId={ciId}, viewId={viewId}");
        // The spinner is hidden before navigating so that it does not stay over the next page.
        SpinnerService.Instance.HideSpinner();
        // Form navigation goes through the messenger rather than an event on this class, so
        // whichever recipient is registered for OpenFormMessage handles it.
        WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, viewId, instance));
    }

    private void OpenFormFromJs(int coId, int ciId, int parentCoId, int parentCiId, string field, AccessMode accessMode)
    {
        LoggerInstance.Info($"OpenFormFromJs: coId={coId}, ciId={ciId}");
        SpinnerService.Instance.HideSpinner();
        // Uses the OpenFormMessage overload that carries the parent record, field and access mode
        // from the script.
        WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, parentCoId, parentCiId, field, accessMode));
    }

    private void OpenView(int coId, int viewId, string conditions)
    {
        // Presenter-opened views carry no options and use normal access, and they share the JS
        // path from here on.
        OpenViewFromJs(coId, viewId, conditions, null, AccessMode.Normal);
    }

    private void OpenViewFromJs(int coId, int viewId, string conditions, IDictionary<string, object>? options, AccessMode accessMode)
    {
        LoggerInstance.Info($"OpenView: coId={coId}, viewId={viewId}");
        SpinnerService.Instance.HideSpinner();
        // Grid views are opened by the page through OpenGridViewRequested, raised on the main
        // thread. Nothing happens without a subscriber.
        MainThread.BeginInvokeOnMainThread(() =>
            OpenGridViewRequested?.Invoke(coId, viewId, conditions, options, accessMode));
    }

    private void OpenMapView(int coId, int viewId, string conditions, string mapLayers, string mapMode, int mapRecord, FormModes formMode)
    {
        LoggerInstance.Info($"OpenMapView: coId={coId}, viewId={viewId}");
        SpinnerService.Instance.HideSpinner();
        // Map views, like forms, go through the messenger with every map parameter passed
        // unchanged.
        WeakReferenceMessenger.Default.Send(new OpenMapViewMessage(coId, viewId, conditions, mapLayers, mapMode, mapRecord, formMode));
    }

    #endregion
}
