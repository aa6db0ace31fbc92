using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Streamline.Messages;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.EventsArgs;

namespace Streamline.Presentation.UI.ViewModels.COForm;

/// <summary>
/// A record's form (COFormPage) over the form presenter and its operations, which the container
/// shares between forms: the form on show sets them up for its record and takes their callbacks and
/// events; a form shown again after another sets them up again, from the draft the presenter keeps
/// of what was entered. The presenter's tabs become the tab bar and the carousel's tabs, their
/// sections groups of field rows; the record's related lists are a section of the first tab. The
/// title bar shows the form's actions (update, delete, attachments, the object's actions) with
/// Save (the draft) and Sync (the record again from the server). A new record made for a map
/// object (a geo field's association form) runs on the association form presenter, which
/// associates the record with the object once it is created.
/// </summary>
public partial class COFormViewModel : ObservableObject
{
    private const string FormRoute = "COFormPage";
    private const string GridRoute = "GridViewPage";
    private const int SaveActionId = int.MinValue;
    private const int SyncActionId = int.MinValue + 1;

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<COFormViewModel>();

    /// <summary>
    /// The form the shared presenter is set up for and reports to.
    /// </summary>
    private static COFormViewModel _current;

    private ICustomObjectFormPresenter _presenter;
    private readonly ICustomObjectFormActionsPresenterExtended _actions;
    private readonly ICustomObjectFormRelatedOperation _related;
    private readonly IMakeCustomAttachmentsItemsOperation _attachments;
    private readonly ICustomViewController _views;
    private readonly IL10NProvider _l10N;
    private IList<CustomActionPresenterItem> _formActions = [];
    private IList<ReferenceToListPresenterItem> _rtlItems = [];
    private IList<RelatedViewPresenterItem> _relatedItems = [];
    private bool _isSetUp;
    private Action<int, int> _associate;

    public COFormViewModel(int coId, int ciId, int viewId)
    {
        CoId = coId;
        CiId = ciId;
        // No view (-1) is kept as 0, the value the page's route query may still replace.
        ViewId = Math.Max(viewId, 0);
        var container = MauiProgram.Container;
        _presenter = container.Get<ICustomObjectFormPresenter>();
        _actions = container.Get<ICustomObjectFormActionsPresenterExtended>();
        _related = container.Get<ICustomObjectFormRelatedOperation>();
        _attachments = container.Get<IMakeCustomAttachmentsItemsOperation>();
        _views = container.Get<ICustomViewController>();
        _l10N = container.Get<IL10NProvider>();
        ToolbarActionTappedCommand = new RelayCommand<int>(OnToolbarActionTapped);
        FieldActionCommand = new RelayCommand<COFormItemViewModel>(OnFieldActionTapped);
    }

    /// <summary>
    /// Raised for a section that shows a CO2 map view: the map's object and view, this record's
    /// object and id, and the form's id.
    /// </summary>
    public event Action<int, int, int, int, int> OpenMapCo2Requested;

    public int CoId { get; private set; }

    public int CiId { get; private set; }

    public int ViewId { get; private set; }

    public ObservableCollection<COFormTabViewModel> Tabs { get; } = new();

    public ICommand ToolbarActionTappedCommand { get; }

    /// <summary>
    /// The command of a field row's action; its parameter is the row.
    /// </summary>
    public ICommand FieldActionCommand { get; }

    [ObservableProperty] private string _title = string.Empty;

    [ObservableProperty] private string _subtitle = string.Empty;

    [ObservableProperty] private bool _needUpdate;

    [ObservableProperty] private IReadOnlyList<NavigationActionItem> _toolbarActions = [];

    [ObservableProperty] private bool _hasTabs;

    [ObservableProperty] private COFormTabViewModel _selectedTab;

    /// <summary>
    /// True until the form's tabs are first shown.
    /// </summary>
    [ObservableProperty] private bool _isLoading = true;

    /// <summary>
    /// True while the presenter builds the form.
    /// </summary>
    [ObservableProperty] private bool _isContentLoading = true;

    public void InitCoId(int coId) => CoId = coId;

    public void InitCiId(int ciId) => CiId = ciId;

    public void InitViewId(int viewId) => ViewId = viewId;

    public void InitAssociationFieldId(int fieldId)
    {
        var association = MauiProgram.Container.Get<ICustomAssociationFormPresenter>();
        _presenter = association;
        _associate = (coId, ciId) => association.Associate(coId, ciId, fieldId);
    }

    private bool IsNew => CiId < 0;

    /// <summary>
    /// Takes the presenter for this form: sets it up for the record the first time and again when
    /// another form had it meanwhile; shown again with it (after a dialog), only redraws.
    /// </summary>
    public void OnAppearing()
    {
        if (_current == this)
        {
            Refresh();
            // The page follows the selected tab again (it let go of the view model while hidden).
            OnPropertyChanged(nameof(SelectedTab));
            return;
        }

        _current?.Detach();
        _current = this;
        Attach();
        SetUp(_isSetUp ? SetUpPresenterSource.AfterRelatedForm : SetUpPresenterSource.Recalculate);
    }

    /// <summary>
    /// The form keeps the presenter while hidden (a dialog or the spinner over it, or a form opened
    /// from it), so the answers of what it started still reach it.
    /// </summary>
    public void OnDisappearing()
    {
    }

    private void SetUp(SetUpPresenterSource source)
    {
        _isSetUp = true;
        IsContentLoading = true;
        IsLoading = Tabs.Count == 0;
        var (coId, ciId, viewId) = (CoId, CiId, ViewId);
        Task.Run(() =>
        {
            try
            {
                _presenter.SetUpPresenter(coId, ciId, viewId, source: source);
                _presenter.RequestTabTitles();
            }
            catch (Exception e)
            {
                Logger.Error($"Setting up the form of {coId}/{ciId} failed: {e.Message}", e);
                OnMain(() => ShowAlert(L("error", "Error"), e.Message));
            }
        });
    }

    private void Attach()
    {
        _presenter.UpdateTitle = (title, subtitle, needUpdate) => OnMain(() =>
        {
            Title = title ?? string.Empty;
            Subtitle = subtitle ?? string.Empty;
            NeedUpdate = needUpdate;
        });
        _presenter.ShowSpinner = _ => OnMain(() => IsContentLoading = true);
        _presenter.HideSpinner = () => OnMain(() => IsContentLoading = false);
        _presenter.ShowMessage = message => OnMain(() => ShowAlert(string.Empty, message));
        _presenter.ShowInfoToast = message => _ = ToastService.ShowInfoAsync(message);
        _presenter.ShowErrorToast = message => _ = ToastService.ShowErrorAsync(message);
        _presenter.Confirm = (question, yes, no) => OnMain(async () =>
        {
            var accepted = await AskAsync(string.Empty, question);
            _ = Task.Run(accepted ? yes : no);
        });
        _presenter.CompletedCustomObjectFormTabsEvent += OnTabsCompleted;
        _presenter.LoadDataFromPresaveEvent += OnFormChanged;
        _presenter.ChangeCustomObjectFormItemsEvent += OnFormChanged;
        _presenter.CompletedCustomObjectRelatedItemsEvent += OnRelatedItems;
        _presenter.CompletedCustomObjectRTLItemsEvent += OnRtlItems;
        _actions.CompleteCustomObjectFormActionsDataEvent += OnFormActions;
        _presenter.CoFormSendOperation.OnCreateSuccessEvent += OnCreated;
        AttachActions();
        AttachFields();
        AttachRecordOperations();
    }

    private void Detach()
    {
        _presenter.CompletedCustomObjectFormTabsEvent -= OnTabsCompleted;
        _presenter.LoadDataFromPresaveEvent -= OnFormChanged;
        _presenter.ChangeCustomObjectFormItemsEvent -= OnFormChanged;
        _presenter.CompletedCustomObjectRelatedItemsEvent -= OnRelatedItems;
        _presenter.CompletedCustomObjectRTLItemsEvent -= OnRtlItems;
        _actions.CompleteCustomObjectFormActionsDataEvent -= OnFormActions;
        _presenter.CoFormSendOperation.OnCreateSuccessEvent -= OnCreated;
    }

    private void OnCreated(object sender, CustomItemsIdsArgs args) => _associate?.Invoke(args.CoId, args.ItemId);

    private void OnTabsCompleted(object sender, CustomObjectFormTabsArgs args) => OnMain(() =>
    {
        Refresh();
        IsLoading = false;
        IsContentLoading = false;
    });

    private void OnFormChanged(object sender, EventArgs args) => OnMain(Refresh);

    private void OnRelatedItems(object sender, CustomObjectRelatedItemsArgs args)
    {
        _relatedItems = args.Value ?? [];
        OnMain(Refresh);
    }

    private void OnRtlItems(object sender, CustomObjectRtlItemsArgs args)
    {
        _rtlItems = args.Value ?? [];
        OnMain(Refresh);
    }

    private void OnFormActions(object sender, CustomActionPresenterItemArgs args)
    {
        _formActions = args.Value ?? [];
        OnMain(BuildToolbar);
    }

    /// <summary>
    /// Takes the presenter's visible tabs and their sections as they are now; the tab bar is built
    /// again only when the tabs themselves changed, keeping the selected tab.
    /// </summary>
    private void Refresh()
    {
        List<CustomObjectFormTab> formTabs;
        try
        {
            formTabs = _presenter.FormTabs?.Where(tab => tab.IsVisible).ToList() ?? [];
        }
        catch (InvalidOperationException)
        {
            // The presenter is building the tabs again; its change event follows.
            return;
        }

        var aliases = formTabs.Select((tab, index) => tab.Alias ?? $"#{index}").ToList();
        if (!aliases.SequenceEqual(Tabs.Select(tab => tab.Alias)))
        {
            var selected = SelectedTab?.Alias;
            Tabs.Clear();
            for (var i = 0; i < formTabs.Count; i++)
                Tabs.Add(new COFormTabViewModel(aliases[i], formTabs[i].Title, SelectTab));
            HasTabs = Tabs.Count > 1;
            SelectTab(Tabs.FirstOrDefault(tab => tab.Alias == selected) ?? Tabs.FirstOrDefault());
        }

        for (var i = 0; i < formTabs.Count; i++)
            Tabs[i].SetSections(CreateSections(formTabs[i], i == 0));
        foreach (var tab in Tabs)
        {
            tab.Sections.OnItemTap = OnItemTapped;
            tab.Sections.OnHeaderTap = OnSectionHeaderTapped;
        }
    }

    private List<COFormSectionViewModel> CreateSections(CustomObjectFormTab tab, bool withRelated)
    {
        var sections = (tab.FormSections ?? [])
            .Where(section => section.IsVisible)
            .Select(section => new COFormSectionViewModel(section, int.MaxValue))
            .ToList();
        if (withRelated && _rtlItems.Count + _relatedItems.Count > 0)
            sections.Add(new COFormSectionViewModel(_rtlItems, _relatedItems));

        foreach (var row in sections.SelectMany(section => section).OfType<COFormItemViewModel>())
        {
            row.TouchFieldActionCommand = FieldActionCommand;
            row.OptionSelected += OnOptionSelected;
        }

        return sections;
    }

    private void SelectTab(COFormTabViewModel selected)
    {
        foreach (var tab in Tabs)
            tab.IsSelected = tab == selected;
        SelectedTab = selected;
    }

    private void OnItemTapped(IGroupItem item)
    {
        switch (item)
        {
            case COFormItemViewModel row:
                TouchField(row.FieldId, FormSections.Header);
                break;
            case COFormRelatedItemViewModel related:
                var list = related.Item;
                Task.Run(() => _related.TryOpenRelatedView(list.CoId, list.ViewId, list.Id, list.FormId, list.FieldId));
                break;
            case COFormRTLItemViewModel rtl when _rtlItems.FirstOrDefault(entry => entry.Id == rtl.Id) is { } entry:
                TouchField(entry.FieldId, FormSections.Body);
                break;
        }
    }

    /// <summary>
    /// A section that shows a CO2 map view opens the map of this record.
    /// </summary>
    private void OnSectionHeaderTapped(COFormSectionViewModel section)
    {
        var view = section.EmbeddedView;
        if (view == null || _views.GetEntryBy(view.ModelId, view.ViewId)?.ViewType != CustomViewType.MapCo2)
            return;
        OpenMapCo2Requested?.Invoke(view.ModelId, view.ViewId, CoId, CiId, _presenter.FormId);
    }

    private void BuildToolbar()
    {
        var items = _formActions
            .Select(action => new NavigationActionItem { Id = action.Id, Title = action.Name, Icon = IconHelper.GetIconName(action.Type) })
            .ToList();
        items.Add(new NavigationActionItem { Id = SaveActionId, Title = L("save", "Save"), Icon = "ic_save.png" });
        if (!IsNew)
            items.Add(new NavigationActionItem { Id = SyncActionId, Title = L("sync", "Sync"), Icon = "ic_sync.png" });
        ToolbarActions = items;
    }

    private void OnToolbarActionTapped(int id)
    {
        switch (id)
        {
            case SaveActionId:
                Task.Run(() =>
                {
                    _presenter.CoFormSaveOperation.SaveFormSync();
                    _ = ToastService.ShowSuccessAsync(L("saved", "Saved"));
                });
                break;
            case SyncActionId:
                Task.Run(() => _presenter.SetUpPresenterWithRefresh(CoId, CiId, ViewId));
                break;
            default:
                if (_formActions.FirstOrDefault(action => action.Id == id) is { } formAction)
                    RunAction(formAction);
                break;
        }
    }

    private void RunAction(CustomActionPresenterItem action) => Task.Run(() =>
        action.CustomActionClick?.Invoke(new CustomActionPresenterItemParams
        {
            ActionId = action.Id,
            CoId = CoId,
            CiId = CiId,
            ViewId = ViewId,
            FormId = _presenter.FormId
        }));

    /// <summary>
    /// Opens a record's form on the shell's stack, over this one or, replacing it, in its place.
    /// </summary>
    private void OpenForm(int coId, int ciId, int viewId, bool replace = false) =>
        Navigate($"{(replace ? "../" : string.Empty)}{FormRoute}?coId={coId}&ciId={ciId}&viewId={viewId}");

    private void OpenView(int coId, int viewId) => Navigate($"{GridRoute}?coId={coId}&viewId={viewId}");

    private void OpenMapView(int coId, int viewId, string conditions, string layers, string mapMode, int mapRecord, FormModes formMode)
    {
        SpinnerService.Instance.HideSpinner();
        WeakReferenceMessenger.Default.Send(new OpenMapViewMessage(coId, viewId, conditions, layers, mapMode, mapRecord, formMode));
    }

    /// <summary>
    /// Leaves the form for the page it was opened from.
    /// </summary>
    private void Close() => Navigate("..");

    private void Navigate(string route) => OnMain(async () =>
    {
        SpinnerService.Instance.HideSpinner();
        try
        {
            if (Shell.Current != null)
                await Shell.Current.GoToAsync(route);
        }
        catch (Exception e)
        {
            Logger.Error($"Navigation to {route} failed: {e.Message}", e);
        }
    });

    private string L(string key, string fallback) => _l10N.GetStringFor(key, fallback);

    private static void OnMain(Action action) => MainThread.BeginInvokeOnMainThread(() =>
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Logger.Error($"Form update failed: {e.Message}", e);
        }
    });

    private static void OnMain(Func<Task> action) => MainThread.BeginInvokeOnMainThread(async () =>
    {
        try
        {
            await action();
        }
        catch (Exception e)
        {
            Logger.Error($"Form dialog failed: {e.Message}", e);
        }
    });
}
