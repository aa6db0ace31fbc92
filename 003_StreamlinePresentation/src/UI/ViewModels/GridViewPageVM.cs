using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Streamline.Messages;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;
using Zenralix.Interfaces.Presenters.SpinnerItems;
using Zenralix.Interfaces.Presenters.SpinnerItems.Beans;
using Zenralix.Interfaces.Presenters.SpinnerItems.EventsArgs;

namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// The records grid of one custom object: the views the user may open (the view switcher), the
/// rows of the chosen view in the presenter's sections, each row a card of the fields its layout
/// shows with its status, its hot buttons and, in a view that allows updates, fields edited in
/// place; sync; the view's actions in the title bar (create among them); the quick search; a
/// record's form opened from its card. A map or board view opens on a page of its own over the
/// grid, which keeps the view whose rows it shows. A form's related list (the route's related
/// parameters) shows the related records of the form's record through the related view
/// presenter, with no view switcher. A geo field's association list (the route's association
/// parameters) shows the records of an object over an association view presenter, where a tapped
/// row is picked instead of opened. The presenters are shared by every grid page, so the page
/// that is shown takes their callbacks and events while it is shown.
/// </summary>
public partial class GridViewPageVM : ObservableObject, IQueryAttributable
{
    private const string ReportRoute = "CoReportPage";
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GridViewPageVM>();

    private readonly ICustomRelatedViewPresenter _relatedViewPresenter;
    private ICustomViewPresenter _viewPresenter;
    private readonly ICustomViewActionsPresenter _actionsPresenter;
    private readonly ICustomViewEnterValueOperation _enterValueOperation;
    private readonly ICustomViewSendOperation _sendOperation;
    private readonly ISpinnerItemPresenter _spinnerItemPresenter;
    private readonly IL10NProvider _l10NProvider;

    /// <summary>
    /// The views offered by the switcher (without the loading and no-views placeholders), and
    /// whether the view shown lets its records be edited on the grid.
    /// </summary>
    private IList<SpinnerItem> _views = [];
    private bool _allowUpdates;

    /// <summary>
    /// The view whose rows the grid shows, and the actions of the view in the title bar.
    /// </summary>
    private int _rowsViewId = -1;
    private IList<CustomActionPresenterItem> _viewActions = [];

    /// <summary>
    /// The related list the route names, or null for the object's own views.
    /// </summary>
    private (int ViewId, long Id, int ParentCoId, int ParentCiId, int FieldId)? _related;

    /// <summary>
    /// The view the route names (a notification, a form's action, a map's link), opened once: the
    /// shell hands the route's query again when the page shows after the one over it has gone.
    /// -1 while the route names none yet, 0 once it has opened.
    /// </summary>
    private int _routeViewId = -1;

    /// <summary>
    /// On an association list, what picking a row (its record's id) does, and whether the map
    /// object of an object types list is a point; else null.
    /// </summary>
    private Action<int> _pick;
    private bool _isPoint;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _subtitle = string.Empty;

    [ObservableProperty]
    private string _viewName = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    private string _message = string.Empty;

    [ObservableProperty]
    private IReadOnlyList<NavigationActionItem> _toolbarActions = [];

    [ObservableProperty]
    private string _searchHint = string.Empty;

    private string _searchText = string.Empty;

    public GridViewPageVM(ICustomViewPresenter viewPresenter,
        ICustomViewActionsPresenter actionsPresenter,
        ICustomViewEnterValueOperation enterValueOperation,
        ICustomViewSendOperation sendOperation,
        ISpinnerItemPresenter spinnerItemPresenter,
        IL10NProvider l10NProvider,
        ICustomRelatedViewPresenter relatedViewPresenter)
    {
        _viewPresenter = viewPresenter;
        _relatedViewPresenter = relatedViewPresenter;
        _actionsPresenter = actionsPresenter;
        _enterValueOperation = enterValueOperation;
        _sendOperation = sendOperation;
        _spinnerItemPresenter = spinnerItemPresenter;
        _l10NProvider = l10NProvider;
        Groups = new GroupedList { OnItemTap = OnCellTap };
        SyncText = l10NProvider.GetStringFor("sync", "Sync");
    }

    public int CoId { get; set; }

    public int ViewId { get; private set; } = -1;

    public GroupedList Groups { get; }

    public string SyncText { get; }

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public bool IsRelated => _related != null;

    /// <summary>
    /// The quick search: each change goes to the presenter, which searches once the text is long
    /// enough.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (!SetProperty(ref _searchText, value))
                return;
            Message = string.Empty;
            Task.Run(() => _viewPresenter.OnSymbolTyped(value ?? string.Empty));
        }
    }

    public void OnAppearing()
    {
        TakeCallbacks();
        SearchHint = _viewPresenter.QuickSearchHint;
        _viewPresenter.DataSetChangedEvent += OnDataSetChanged;
        _actionsPresenter.CompleteCustomViewActionsDataEvent += OnViewActions;
        if (_related is { } related)
        {
            ViewId = related.ViewId;
            Task.Run(() => _relatedViewPresenter.RequestToBuildRelatedViewData(CoId, related.ViewId, related.ParentCiId,
                related.Id, related.ParentCoId, related.FieldId));
            return;
        }

        _spinnerItemPresenter.CompleteSpinnerViewDataEvent += OnViewsReady;
        // The views come with CompleteSpinnerViewDataEvent, at once when they are stored, else
        // after the presenter has synced them.
        Task.Run(() => _spinnerItemPresenter.PrepareSpinnerViewData(CoId));
    }

    /// <summary>
    /// The route of a form's related list: coId, viewId, relatedId, parentCoId, parentCiId and
    /// fieldId; of one view: coId and viewId (the object's own grid has only coId).
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (ApplyAssociationQuery(query))
            return;
        if (!query.ContainsKey("relatedId"))
        {
            if (_routeViewId < 0 && query.TryGetValue("viewId", out var viewId))
                _routeViewId = int.Parse(viewId.ToString()!);
            return;
        }
        int Number(string key) => int.Parse(query[key].ToString()!);
        _related = (Number("viewId"), Number("relatedId"), Number("parentCoId"), Number("parentCiId"), Number("fieldId"));
        _viewPresenter = _relatedViewPresenter;
    }

    /// <summary>
    /// The route of a geo field's association list: associationFieldId, the field through which a
    /// picked record of the object is associated with the selected map object (association view
    /// presenter), after which the list goes back; or isPoint and addNew, the object types a map
    /// object may be associated with (association type view presenter), whose pick opens the list
    /// or the new record's form of that type in its place.
    /// </summary>
    private bool ApplyAssociationQuery(IDictionary<string, object> query)
    {
        string Value(string key) => query[key].ToString()!;
        if (query.ContainsKey("associationFieldId"))
        {
            var association = MauiProgram.Container.Get<ICustomAssociationViewPresenter>();
            var fieldId = int.Parse(Value("associationFieldId"));
            _viewPresenter = association;
            _pick = ciId =>
            {
                association.OnSelected(CoId, ciId, fieldId);
                OnMain(() => Shell.Current?.GoToAsync(".."));
            };
            return true;
        }

        if (!query.ContainsKey("isPoint"))
            return false;
        var types = MauiProgram.Container.Get<ICustomAssociationTypeViewPresenter>();
        var addNew = bool.Parse(Value("addNew"));
        _isPoint = bool.Parse(Value("isPoint"));
        _viewPresenter = types;
        _pick = ciId => types.OnSelected(CoId, ciId, addNew);
        types.OpenAssociation = (coId, fieldId) => OnMain(() => Shell.Current?.GoToAsync($"../GridViewPage?coId={coId}&associationFieldId={fieldId}"));
        types.OpenAssociationForm = (coId, ciId, fieldId) =>
            OnMain(() => Shell.Current?.GoToAsync($"../COFormPage?coId={coId}&ciId={ciId}&associationFieldId={fieldId}"));
        types.ExitWithError = message => OnMain(() =>
        {
            _ = ToastService.ShowErrorAsync(message);
            Shell.Current?.GoToAsync("..");
        });
        return true;
    }

    public void OnDisappearing()
    {
        _viewPresenter.DataSetChangedEvent -= OnDataSetChanged;
        _actionsPresenter.CompleteCustomViewActionsDataEvent -= OnViewActions;
        _spinnerItemPresenter.CompleteSpinnerViewDataEvent -= OnViewsReady;
        // Leaving the grid sends the record edited on it, before another grid takes the presenter.
        _viewPresenter.OnLeaveView();
    }

    [RelayCommand]
    private async Task SwitchView()
    {
        if (_views.Count == 0)
            return;
        var chosen = await new ActionSheetBuilder()
            .WithTitle(_l10NProvider.GetStringFor("views", "Views"))
            .WithCancel(_l10NProvider.GetStringFor("cancel", "Cancel"))
            .AddButtons(_views.Select(v => v.Name).ToArray())
            .ShowAsync();
        var view = _views.FirstOrDefault(v => v.Name == chosen);
        if (view == null || view.Id == ViewId)
            return;
        _spinnerItemPresenter.UpdateSpinnerViewData(CoId, view.Id);
        OpenView(view.Id);
    }

    [RelayCommand]
    private void Sync()
    {
        Message = string.Empty;
        _viewPresenter.SyncCustomView(true);
    }

    [RelayCommand]
    private void LoadMore() => Task.Run(() =>
    {
        if (IsRelated)
            _relatedViewPresenter.LoadNextRelatedViewInstances();
        else
            _viewPresenter.LoadNextViewInstances();
    });

    /// <summary>
    /// Runs the view's action chosen in the title bar.
    /// </summary>
    [RelayCommand]
    private void RunAction(int id)
    {
        if (_viewActions.FirstOrDefault(action => action.Id == id) is { } action)
            Task.Run(() => action.CustomActionClick(new CustomActionPresenterItemParams { ActionId = action.Id, CoId = CoId, ViewId = action.ViewId }));
    }

    private void TakeCallbacks()
    {
        _viewPresenter.ShowSpinner = () => SetLoading(true);
        _viewPresenter.ShowLoadSpinner = () => SetLoading(true);
        _viewPresenter.HideSpinner = () => SetLoading(false);
        _viewPresenter.ShowErrorMessage = message => ToastService.ShowErrorAsync(message);
        _viewPresenter.ShowMessage = (message, _) => OnMain(() => Message = message);
        _viewPresenter.ShowViewLoadingError = message => OnMain(() => Message = message);
        _viewPresenter.ShowEmptyTableMessage = message => OnMain(() => Message = message);
        _viewPresenter.UpdateTitle = (name, lastSync, _) => OnMain(() =>
        {
            Title = name;
            Subtitle = lastSync;
        });
        _viewPresenter.OpenForm = OpenForm;
        _viewPresenter.OpenCalendar = OpenCalendar;
        _viewPresenter.OpenCalendarCo2 = OpenCalendar;
        _viewPresenter.OpenReport = (coId, viewId) => OnMain(() => Shell.Current?.GoToAsync($"{ReportRoute}?coId={coId}&viewId={viewId}"));
        _viewPresenter.OpenMapView = (coId, viewId, conditions, layers, mode, record, formMode) =>
            WeakReferenceMessenger.Default.Send(new OpenMapViewMessage(coId, viewId, conditions, layers, mode, record, formMode));
        _viewPresenter.OpenMapCo2View = (coId, viewId, embeddedCoId, recordId, formId) =>
            OnMain(() => Shell.Current?.Navigation.PushAsync(new Streamline.Presentation.UI.Pages.MapPage(coId, viewId, embeddedCoId, recordId, formId)));
        _viewPresenter.StartSearchSpinner = () => SetLoading(true);
        _viewPresenter.StopSearchSpinner = () => SetLoading(false);
        _viewPresenter.UpdateRow = (_, _) => OnMain(ShowRows);
        _viewPresenter.RemoveRow = _ => OnMain(ShowRows);
        _viewPresenter.LockRecord = (_, ciId) => SetLocked(ciId, true);
        _viewPresenter.UnlockRecord = (_, ciId) => SetLocked(ciId, false);

        _actionsPresenter.ShowLoadSpinner = () => SetLoading(true);
        _actionsPresenter.HideSpinner = () => SetLoading(false);
        _actionsPresenter.ShowLockMessage = message => ToastService.ShowWarningAsync(message);
        _actionsPresenter.ShowMessage = (message, _) => ToastService.ShowInfoAsync(message);
        _actionsPresenter.OpenForm = OpenForm;
        _actionsPresenter.OpenFormPopup = (coId, ciId, viewId, instance, _) => OpenForm(coId, ciId, viewId, instance);
        _actionsPresenter.ReloadView = () => OnMain(() => OpenView(ViewId));

        _enterValueOperation.ShowWarning = message => ToastService.ShowWarningAsync(message);
        _enterValueOperation.ShowSpinner = _ => SetLoading(true);
        _enterValueOperation.ShowOptionsDialog = (ok, title, options, _) => OnMain(async () =>
        {
            var chosen = await new ActionSheetBuilder()
                .WithTitle(title)
                .WithCancel(_l10NProvider.GetStringFor("cancel", "Cancel"))
                .AddButtons(options.Select(o => o.Name).ToArray())
                .ShowAsync();
            if (options.FirstOrDefault(o => o.Name == chosen) is { } option)
                await Task.Run(() => ok(option));
        });

        _sendOperation.LockRecord = (_, ciId) => SetLocked(ciId, true);
        _sendOperation.UnlockRecord = (_, ciId) => SetLocked(ciId, false);
        _sendOperation.ShowToast = message => ToastService.ShowInfoAsync(message);
    }

    private void OnViewsReady(object sender, SpinnerViewItemsArgs args)
    {
        var items = args.Value.ToList();
        OnMain(() =>
        {
            _views = items.Where(v => v.Id > 0).ToList();
            if (_views.Count == 0)
            {
                // "Loading..." or "No available views".
                ViewName = items.FirstOrDefault()?.Name ?? string.Empty;
                return;
            }

            // The view the route names opens first, through the presenter also where the switcher
            // does not list it (a calendar or a report opens its page over the grid).
            var routeViewId = _routeViewId;
            _routeViewId = 0;
            if (routeViewId > 0 && _views.All(v => v.Id != routeViewId))
            {
                Task.Run(() => _viewPresenter.RequestToBuildViewData(CoId, routeViewId));
                return;
            }

            // Back on the page the view whose rows it showed stays (a map opened from the switcher
            // is not opened again); else the last one the user chose.
            OpenView(routeViewId > 0 ? routeViewId : _views.Any(v => v.Id == _rowsViewId) ? _rowsViewId : _spinnerItemPresenter.LastActiveView);
        });
    }

    private void OpenView(int viewId)
    {
        var view = _views.FirstOrDefault(v => v.Id == viewId) ?? _views.FirstOrDefault();
        if (view == null)
            return;
        ViewId = view.Id;
        ViewName = view.Name;
        _allowUpdates = view.AllowUpdates;
        Message = string.Empty;
        // The view opens without a search: the presenter drops it.
        _searchText = string.Empty;
        OnPropertyChanged(nameof(SearchText));
        Task.Run(() =>
        {
            if (_viewPresenter is ICustomAssociationTypeViewPresenter types)
                types.RequestToBuildViewData(CoId, view.Id, null, _isPoint);
            else
                _viewPresenter.RequestToBuildViewData(CoId, view.Id);
        });
    }

    private void OnDataSetChanged(object sender, int viewId)
    {
        _rowsViewId = viewId;
        OnMain(ShowRows);
    }

    private void OnViewActions(object sender, CustomActionPresenterItemArgs args)
    {
        var actions = args.Value.ToList();
        OnMain(() =>
        {
            _viewActions = actions;
            ToolbarActions = actions.Select(action => new NavigationActionItem { Id = action.Id, Title = action.Name, Icon = IconHelper.GetIconName(action.Type) }).ToList();
        });
    }

    /// <summary>
    /// Shows the presenter's sections as groups. A card whose content has not changed stays (with
    /// the new handlers), so a field being edited on it is not lost.
    /// </summary>
    private void ShowRows()
    {
        try
        {
            var shown = new Dictionary<int, GridCellModel>();
            foreach (var cell in Groups.SelectMany(group => group).OfType<GridCellModel>())
                shown.TryAdd(cell.InstanceId, cell);

            var groups = _viewPresenter.ViewSections.ToList().Select(section =>
            {
                var cells = section.Items.ToList().Select(row =>
                {
                    var fresh = ToCell(row);
                    if (!shown.TryGetValue(row.InstanceId, out var old) || !old.ContentEquals(fresh))
                        return fresh;
                    old.TakeCallbacksFrom(fresh);
                    return old;
                });
                return Groups.CreateGroup(section.Name, section.Name, true, cells.Cast<IGroupItem>().ToArray());
            }).ToList();
            Groups.UpdateGroups(groups);
        }
        catch (InvalidOperationException ex)
        {
            // A build changed the sections while they were read; its DataSetChangedEvent follows.
            Logger.Debug($"Grid sections changed while shown: {ex.Message}");
        }
    }

    private GridCellModel ToCell(GridViewRow row)
    {
        var cell = new GridCellModel(row.InstanceId)
        {
            CardBgColor = ToColor(row.RowBgColor, Colors.Transparent),
            Actions = (row.Actions ?? []).Select(action => ToHotButton(row, action)).ToList(),
            // In a view that allows updates a tap on a field edits it and the form opens from the
            // card's open bar; else a tap anywhere on the card opens the form.
            HasOpenFormIcon = _allowUpdates && row.CanOpenForm,
            OpensFormOnTap = !_allowUpdates && row.CanOpenForm,
            IsError = row.IsError,
            IsNoSync = row.IsNoSync,
            IsNotified = row.IsNotified,
            OpenFormCommand = new RelayCommand(() => OpenForm(row.ObjectId, row.InstanceId, row.ViewId, null)),
            FieldTapAction = (fieldId, value) => Task.Run(() => _viewPresenter.OnFieldTap(row.InstanceId, fieldId, value)),
            ValidateFieldValue = (fieldId, value) => _enterValueOperation.ValidateFieldValue(row.ObjectId, fieldId, value),
            IsLocked = row.IsLocked,
            IsSubmitted = row.IsSubmitted,
        };
        cell.Fields = (row.Fields ?? []).Select(ToField).ToList();
        return cell;
    }

    private static GridFieldModel ToField(GridViewField field) => new()
    {
        FieldId = field.FieldId,
        FieldType = field.FieldType,
        RawValue = field.Value ?? string.Empty,
        IsEditable = field.IsEditable,
        MaxLength = field.MaxLength,
        IsInlineEditType = field.IsInlineEditing,
        Row = field.Row,
        Column = field.Column,
        Width = Math.Max(1, field.Width),
        Label = FieldText(field),
        TextColor = ToColor(field.ItemColor, Colors.Black),
        FontSize = field.FontSize switch
        {
            FontSize.Large => 16,
            FontSize.Small => 12,
            _ => 14,
        },
        FontFamily = field.IsBold ? "OpenSansSemibold" : null,
        TextDecorations = field.IsLineThrough ? TextDecorations.Strikethrough : TextDecorations.None,
        HorizontalTextAlignment = field.TextAlign switch
        {
            FontAlign.Horizontal => TextAlignment.Center,
            FontAlign.Right => TextAlignment.End,
            _ => TextAlignment.Start,
        },
        BgColor = ToColor(field.BgColor, Colors.Transparent),
        MaxLines = field.IsWrap ? -1 : 1,
        LineBreakMode = field.IsWrap ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation,
    };

    /// <summary>
    /// The field's title (with its colon, when the layout shows the name) and its shown value, or
    /// the placeholder while it has none; transformed as the appearance asks.
    /// </summary>
    private static string FieldText(GridViewField field)
    {
        var value = string.IsNullOrEmpty(field.VisibleValue) ? field.Placeholder ?? string.Empty : field.VisibleValue;
        value = field.Transformation switch
        {
            AppearanceRuleTransformation.Uppercase => value.ToUpperInvariant(),
            AppearanceRuleTransformation.Lowercase => value.ToLowerInvariant(),
            _ => value,
        };
        return string.IsNullOrEmpty(field.Title) ? value : $"{field.Title} {value}".TrimEnd();
    }

    private static HotButtonModel ToHotButton(GridViewRow row, CustomActionPresenterItem action) => new()
    {
        Label = action.Name,
        Icon = IconHelper.GetIconName(action.Type) is { } icon ? ImageSource.FromFile(icon) : null,
        // Sized by its content.
        Width = -1,
        TextColor = ToColor(action.TextColor, Colors.DarkGray),
        FontAttributes = action.IsBold ? FontAttributes.Bold : FontAttributes.None,
        Command = new RelayCommand(() => Task.Run(() => action.CustomActionClick(new CustomActionPresenterItemParams
        {
            ActionId = action.Id,
            CoId = row.ObjectId,
            CiId = row.InstanceId,
            ViewId = action.ViewId,
            ParentCoId = row.ParentCoId,
            ParentCiId = row.ParentCiId,
            ParentFieldId = row.ParentFieldId,
        }))),
    };

    private void OnCellTap(IGroupItem item)
    {
        if (_pick != null)
        {
            if (item is GridCellModel { IsLocked: false } picked)
                Task.Run(() => _pick(picked.InstanceId));
            return;
        }

        if (item is GridCellModel { OpensFormOnTap: true, IsLocked: false } cell)
            cell.OpenFormCommand?.Execute(null);
    }

    private static void OpenForm(int coId, int ciId, int viewId, Zenralix.Interfaces.Components.Custom.Instances.Models.Beans.CustomInstance instance) =>
        WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, viewId, instance));

    /// <summary>
    /// A calendar-type view opens in the calendar page over the grid.
    /// </summary>
    private static void OpenCalendar(int coId, int viewId) =>
        OnMain(() => Shell.Current?.Navigation.PushAsync(new Streamline.Presentation.UI.Pages.CalendarPage(coId, viewId)));

    private void SetLoading(bool isLoading) => OnMain(() => IsLoading = isLoading);

    private void SetLocked(int ciId, bool isLocked) => OnMain(() =>
    {
        foreach (var cell in Groups.SelectMany(group => group).OfType<GridCellModel>().Where(cell => cell.InstanceId == ciId))
            cell.IsLocked = isLocked;
    });

    private static Color ToColor(string hex, Color fallback) =>
        !string.IsNullOrEmpty(hex) && Color.TryParse(hex, out var color) ? color : fallback;

    private static void OnMain(Action action) => MainThread.BeginInvokeOnMainThread(action);
}
