using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Streamline.Messages;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Pages;
using Zenralix.Interfaces.Presenters.CoReportPresenter;
using Zenralix.Interfaces.Presenters.CoReportPresenter.EventsArgs;

namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// The report of a report view (the route's coId and viewId): the title the presenter gives, the
/// data of the report it builds (pages for a web view) with its alert, the spinner and the message
/// when the data is absent; errors and the presenter's notes come up as toasts. A link the report's
/// page follows goes to the presenter, which opens the view, form or map it names as the grid and
/// the form pages do. The presenter is shared, so the page shown takes its callbacks and event.
/// </summary>
public partial class CoReportViewModel : ObservableObject, IQueryAttributable
{
    private const string GridRoute = "GridViewPage";
    private const int NoView = -1;

    private readonly ICoReportPresenter _presenter = MauiProgram.Container.Get<ICoReportPresenter>();
    private int _coId;
    private int _viewId;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    private string _message = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAlert))]
    private string _alert = string.Empty;

    [ObservableProperty]
    private IReadOnlyList<string> _reports = [];

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public bool HasAlert => !string.IsNullOrEmpty(Alert);

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        _coId = int.Parse(query["coId"].ToString()!);
        _viewId = int.Parse(query["viewId"].ToString()!);
    }

    public void OnAppearing()
    {
        _presenter.ShowSpinner = () => OnMain(() => IsLoading = true);
        _presenter.HideSpinner = () => OnMain(() => IsLoading = false);
        _presenter.ShowErrorMessage = message => ToastService.ShowErrorAsync(message);
        _presenter.ShowToast = message => ToastService.ShowInfoAsync(message);
        _presenter.ShowAbsentDataMessage = message => OnMain(() => Message = message);
        _presenter.UpdateTitle = title => OnMain(() => Title = title);
        _presenter.OpenView = (coId, viewId, _) => OpenView(coId, viewId);
        _presenter.SwitchView = OpenView;
        _presenter.OpenForm = (coId, ciId) => WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, NoView, null));
        _presenter.OpenMapView = (coId, viewId, conditions, layers, mode, record, formMode) =>
            WeakReferenceMessenger.Default.Send(new OpenMapViewMessage(coId, viewId, conditions, layers, mode, record, formMode));
        _presenter.OpenMapCo2View = (coId, viewId, embeddedCoId, recordId, formId) =>
            OnMain(() => Shell.Current?.Navigation.PushAsync(new MapPage(coId, viewId, embeddedCoId, recordId, formId)));
        _presenter.DataSetChangedEvent += OnDataSetChanged;
        Task.Run(() => _presenter.RequestToBuildViewData(_coId, _viewId));
    }

    public void OnDisappearing() => _presenter.DataSetChangedEvent -= OnDataSetChanged;

    /// <summary>
    /// A link followed on the report's page, by its path and query.
    /// </summary>
    public void OpenLink(string path, string query) => Task.Run(() => _presenter.OnLinkClicked(path, query));

    private void OnDataSetChanged(object sender, CoReportEntityArgs args) => OnMain(() =>
    {
        Message = string.Empty;
        Alert = args.Value.AlertMessage ?? string.Empty;
        Reports = args.Value.Data?.ToList() ?? [];
    });

    private static void OpenView(int coId, int viewId) =>
        OnMain(() => Shell.Current?.GoToAsync($"{GridRoute}?coId={coId}&viewId={viewId}"));

    private static void OnMain(Action action) => MainThread.BeginInvokeOnMainThread(action);
}
