/*
 * Connects the calendar view model to the page's title bar, header, legend and week view, and
 * turns its navigation requests into pages. Handlers are attached in OnAppearing and detached in
 * OnDisappearing, so each is attached once per appearance. Presenters are initialized only after
 * the handlers are attached, and data is requested after that. Mode changes and visible-month
 * changes go back to the view model, which rebinds the header text.
 */
using Streamline.Presentation.Helpers;
using Streamline.Presentation.UI.Implementations;
using Streamline.Presentation.UI.ViewModels;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// A calendar view of an object: the week, three days or day of its items (WeekView), the month and
/// mode header with the legend, the view's actions in the title bar. Opened for a view of the
/// calendar type, like the map page, with the object and view ids.
/// </summary>
public partial class CalendarPage : ContentPage
{
    private const string GridRoute = "GridViewPage";
    /// <summary>
    /// Entries line up with the action sheet's titles by index, so a chosen title's position
    /// selects its mode.
    /// </summary>
    private static readonly int[] Modes = [1, 3, 7];

    private readonly CalendarViewModel _viewModel;

    public CalendarPage(int coId, int viewId)
    {
        InitializeComponent();
        _viewModel = new CalendarViewModel(coId, viewId, new DateTimePickerService());
        BindingContext = _viewModel;
        // Sets the header before any week is shown; later changes come from VisibleMonthChanged.
        _viewModel.MonthYearText = FormatMonth(_viewModel.InitDate);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.OpenGridViewRequested += OnOpenGridViewRequested;
        _viewModel.OpenMapCo2Requested += OnOpenMapCo2Requested;
        _viewModel.ShowAlertRequested += DisplayAlert;
        TitleView.ActionInvoked += OnActionInvoked;
        Header.LegendRequested += OnLegendRequested;
        Header.ModeRequested += OnModeRequested;
        Week.EventSelected += _viewModel.HandleEventSelected;
        Week.TapFreeSpace += _viewModel.HandleTapFreeSpace;
        Week.VisibleMonthChanged += OnVisibleMonthChanged;
        // Runs after every subscription above, so a handler is already attached for any request
        // this start causes.
        _viewModel.InitializePresenters();
        _viewModel.RequestData();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Presenters are reset before the handlers are detached.
        _viewModel.ResetPresenters();
        _viewModel.OpenGridViewRequested -= OnOpenGridViewRequested;
        _viewModel.OpenMapCo2Requested -= OnOpenMapCo2Requested;
        _viewModel.ShowAlertRequested -= DisplayAlert;
        TitleView.ActionInvoked -= OnActionInvoked;
        Header.LegendRequested -= OnLegendRequested;
        Header.ModeRequested -= OnModeRequested;
        Week.EventSelected -= _viewModel.HandleEventSelected;
        Week.TapFreeSpace -= _viewModel.HandleTapFreeSpace;
        Week.VisibleMonthChanged -= OnVisibleMonthChanged;
    }

    private async void OnActionInvoked(object sender, int actionId) => await _viewModel.HandleActionInvokedAsync(actionId);

    private void OnLegendRequested(object sender, EventArgs e)
    {
        // Groups are set again on every toggle, so the legend shows the view model's current
        // groups whenever it is opened.
        Legend.SetLegendGroups(_viewModel.LegendGroups);
        Legend.IsVisible = !Legend.IsVisible;
    }

    /// <summary>
    /// Day, three days or a week; the items already loaded are laid out again.
    /// </summary>
    private async void OnModeRequested(object sender, EventArgs e)
    {
        var titles = Modes.Select(_viewModel.GetModeBtnTitle).ToArray();
        var chosen = await DisplayActionSheet(null, "Cancel", null, titles);
        // Cancel or a dismissed sheet gives a text that is not among the titles, so the index is
        // -1 and the mode is kept.
        var index = Array.IndexOf(titles, chosen);
        if (index < 0)
            return;

        _viewModel.ChangeMode(Modes[index]);
    }

    private void OnVisibleMonthChanged(DateTime date) => _viewModel.MonthYearText = FormatMonth(date);

    /// <summary>
    /// Full month name and four-digit year, in the app's culture.
    /// </summary>
    private static string FormatMonth(DateTime date) => date.ToString("MMMM yyyy", AppCultureProvider.Current);

    private void OnOpenGridViewRequested(int coId, int viewId, string conditions, IDictionary<string, object> options, AccessMode accessMode) =>
        Shell.Current?.GoToAsync($"{GridRoute}?coId={coId}&viewId={viewId}");

    private async void OnOpenMapCo2Requested(int coId, int viewId, int embeddedCoId, int recordId, int formId) =>
        await Navigation.PushAsync(new MapPage(coId, viewId, embeddedCoId, recordId, formId));
}
