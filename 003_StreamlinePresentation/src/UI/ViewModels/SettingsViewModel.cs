/*
 * Shows the settings screen as collapsible groups of rows and saves each edit back through the
 * settings presenter. Rebuilds run off the main thread and load the presenter's sections into
 * `_tableItems`, which is keyed by section header. `FillGroupsList` then turns that table into
 * groups on the main thread. Tapping a row toggles a boolean in place or opens a prompt, alert or
 * action sheet. Every change goes through a queue that hands items one by one to `SaveSetting`.
 * `OnAppearing` subscribes to language changes and loads the table, and `OnDisappearing` stops the
 * queue and unsubscribes. Twenty title taps reveal a toolbar action that merges hidden sections in
 * and keeps them across later rebuilds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;
using Keyboard = Microsoft.Maui.Keyboard;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.Settings;
using Zenralix.Interfaces.Presenters.Settings.Beans;
using IMessenger = CommunityToolkit.Mvvm.Messaging.IMessenger;

namespace Streamline.Presentation.UI.ViewModels;

public partial class SettingsViewModel : ObservableObject, IRecipient<Messages.LanguageChangedMessage>
{
    /// <summary>
    /// Shared by the toolbar item built in OnTitleTapped and the check in OnToolbarActionTapped, so
    /// both must use this same value.
    /// </summary>
    private const int ShowHiddenItemsActionId = 102;
    /// <summary>
    /// Every call site uses the null-conditional operator, so logging is skipped when no logger is
    /// available.
    /// </summary>
    private static readonly IAppLogger? Logger = LoggerFactoryWrapper.GetLogger<SettingsViewModel>();

    /// <summary>
    /// Counts title taps up to 20 and is never reset, so the hidden-items action can appear only
    /// once per view model.
    /// </summary>
    private int _titleTappedCount;
    /// <summary>
    /// Becomes true once hidden sections are revealed; RebuildTableItems reads it to add them again
    /// after each rebuild.
    /// </summary>
    private bool _showHiddenItems;

    /// <summary>
    /// Orders saves: items passed to EnqueueSettingUpdate reach SaveSetting through this queue's
    /// handler. It is stopped in OnDisappearing and before a dependency rebuild.
    /// </summary>
    private readonly AsyncQueue<SettingItem> _settingsQueue;

    [ObservableProperty]
    private IList<NavigationActionItem>? _toolbarActions;

    [ObservableProperty]
    private GroupedList<Group>? _groupsList;

    private static IDependencyInjection? DiContainer => MauiProgram.Container;
    /// <summary>
    /// Resolved from the container on every access, so with no container the presenter is null and
    /// loads and saves do nothing.
    /// </summary>
    private ISettingsPresenter? SettingsPresenter => DiContainer?.Get<ISettingsPresenter>();
    private IL10NProvider? L10NProvider => DiContainer?.Get<IL10NProvider>();

    /// <summary>
    /// Public for binding, and raised again in Receive so the title updates after a language
    /// change.
    /// </summary>
    public string TitleText => L10NProvider?.GetStringFor("settings", "Settings") ?? "Settings";
    private string ApplyButton => GetLocalizedString("apply", "Apply");
    private string CancelButton => GetLocalizedString("cancel", "Cancel");
    private string ShowHiddenItemsAction => GetLocalizedString("show_hidden_items", "Show Hidden Items");

    /// <summary>
    /// Maps each section header to its editable items. RebuildTableItems replaces it as a whole,
    /// MergeTableItems appends to it, and FillGroupsList renders it in dictionary order.
    /// </summary>
    private IDictionary<string, IList<SettingItem>> _tableItems = new Dictionary<string, IList<SettingItem>>();

    public SettingsViewModel()
    {
        _groupsList = new GroupedList<Group>
        {
            OnHeaderTap = OnHeaderTap,
            OnItemTap = OnItemTap
        };

        // The handler saves synchronously, so each item is fully passed to the presenter before
        // its completed task returns to the queue.
        _settingsQueue = new AsyncQueue<SettingItem>(item =>
        {
            SaveSetting(item);
            return Task.CompletedTask;
        });
    }

    private void SaveSetting(SettingItem item)
    {
        Logger?.Debug($"SaveSetting: {item.Header} = {item.Value}");

        // A null value is sent as an empty string.
        var strValue = item.Value?.ToString() ?? string.Empty;
        // True only when the text parses as a true boolean: "True" gives true, while "False", "42"
        // or an empty string give false.
        var boolValue = bool.TryParse(strValue, out var parsed) && parsed;

        SettingsPresenter?.UpdateSettings(new List<SettingsItemResult>
        {
            new(item.Header, strValue, boolValue)
        });
    }

    #region Lifecycle

    public async void OnAppearing()
    {
        try
        {
            Logger?.Info("SettingsPage appearing");

            // The weak-reference messenger does not keep this view model alive, and pairing this
            // call with OnDisappearing limits messages to a visible page.
            WeakReferenceMessenger.Default.Register<Messages.LanguageChangedMessage>(this);

            await RequestSettingsItemsAsync();
        }
        catch (Exception ex)
        {
            Logger?.Error($"Error in OnAppearing: {ex.Message}", ex);
            await ToastService.ShowErrorAsync("Failed to load settings");
        }
    }

    public async void OnDisappearing()
    {
        Logger?.Info("SettingsPage disappearing");

        await _settingsQueue.StopAsync();

        WeakReferenceMessenger.Default.Unregister<Messages.LanguageChangedMessage>(this);
    }

    #endregion

    #region Language Change

    /// <summary>
    /// Raising change notifications makes bindings read the localized properties again. The table
    /// is then rebuilt off the main thread and the bound list is refilled on it.
    /// </summary>
    public void Receive(Messages.LanguageChangedMessage message)
    {
        Logger?.Debug($"Language changed to: {message.NewLanguage}");

        OnPropertyChanged(nameof(TitleText));
        OnPropertyChanged(nameof(ApplyButton));
        OnPropertyChanged(nameof(CancelButton));
        OnPropertyChanged(nameof(ShowHiddenItemsAction));

        // Run heavy recreation work off main thread
        _ = Task.Factory.StartNew(async () =>
        {
            await Task.Run(RebuildTableItems);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                FillGroupsList();
            });
        });
    }

    #endregion

    #region Commands

    [RelayCommand]
    private void OnTitleTapped()
    {
        // Makes the action fire once: the 19th tap stores 19 and returns, the 20th stores 20 and
        // sets the toolbar, and later taps return here.
        if (_titleTappedCount >= 20) return;

        _titleTappedCount++;

        if (_titleTappedCount < 20) return;

        ToolbarActions = new List<NavigationActionItem>
        {
            new() { Id = ShowHiddenItemsActionId, Icon = "ic_eye.png" }
        };
    }

    [RelayCommand]
    private void OnToolbarActionTapped(int actionId)
    {
        // Other action ids are ignored. Clearing the toolbar afterwards removes the action for
        // good, because the tap counter stays at 20.
        if (actionId != ShowHiddenItemsActionId) return;

        ShowHiddenItems();
        ToolbarActions = new List<NavigationActionItem>();
    }

    private void OnHeaderTap(Group group)
    {
        // No-op
    }

    private void OnItemTap(IGroupItem groupItem)
    {
        // Only settings rows are handled; any other group item type is ignored.
        if (groupItem is not SettingsItemModel model) return;

        Logger?.Info($"On item click {model.Title}");

        // The row's Id is matched against item headers, so if two items in a section share a
        // header, the first one wins.
        var item = GetSettingsItem(model.GroupId, model.Id);
        if (item is null) return;

        HandleItemClick(model, item);
    }

    /// <summary>
    /// Returns null when the section or the header is missing, for example after a rebuild has
    /// dropped the item.
    /// </summary>
    private SettingItem? GetSettingsItem(string groupId, string itemId)
    {
        if (!_tableItems.TryGetValue(groupId, out var items))
            return null;

        return items.FirstOrDefault(x => x.Header == itemId);
    }

    private void HandleItemClick(SettingsItemModel itemModel, SettingItem item)
    {
        // Read-only items show a warning and stop, while action items always pass because they
        // only display or copy. The warning toast is not awaited.
        if (!item.CanEdit && item.FieldType != FieldTypes.Action)
        {
            var message = "These settings cannot be adjusted when the user is logged in. Log out and try again.";
            ToastService.ShowWarningAsync(GetLocalizedString("warningChangeNotRuntimeSetting", message));
            return;
        }

        if (item.FieldType == FieldTypes.Boolean)
        {
            // The row model is updated at once, so the switch shows the new state before the
            // queued save runs.
            item.Toggle();
            itemModel.BoolValue = item.GetBoolValue();
            itemModel.DisplayValue = item.Value?.ToString();
            EnqueueSettingUpdate(item);

            // Only settings marked with dependencies trigger a full rebuild from the presenter,
            // once the queued save has stored the new value. The rebuild runs off the main thread,
            // and the list is refilled on the main thread.
            if (item.HasDependencies)
            {
                _ = Task.Run(async () =>
                {
                    await _settingsQueue.StopAsync();
                    // This replaces `_tableItems`, so SettingItem objects from earlier taps no
                    // longer belong to the table.
                    RebuildTableItems();
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FillGroupsList();
                    });
                });
            }
        }
        else
        {
            // The dialog task is discarded; ShowEditDialog applies and queues its own result.
            _ = ShowEditDialog(itemModel, item);
        }
    }

    #endregion

    #region Data Loading

    private void RebuildTableItems()
    {
        // Each section becomes fresh SettingItem copies keyed by header. A null presenter or
        // result gives an empty table, and ToDictionary throws if two sections share a header.
        _tableItems = SettingsPresenter?
            .ConstructSettingsItems()
            ?.ToDictionary(x => x.Header,
                x => (IList<SettingItem>)x.SectionItems
                    .Select(y => new SettingItem(y))
                    .ToList())
            ?? new Dictionary<string, IList<SettingItem>>();

        // Hidden sections come back in a rebuild only after ShowHiddenItems has set the flag.
        // Without this check, a language change, dependency refresh or reappearing page would drop them.
        if (!_showHiddenItems) return;

        // Built the same way, but flagged hidden so their rows use the hidden text color.
        var hiddenItems = SettingsPresenter?
            .ConstructHiddenSettingsItems()
            ?.ToDictionary(x => x.Header,
                x => (IList<SettingItem>)x.SectionItems
                    .Select(y => new SettingItem(y, hidden: true))
                    .ToList())
            ?? new Dictionary<string, IList<SettingItem>>();

        MergeTableItems(hiddenItems);
    }

    private async Task ShowEditDialog(SettingsItemModel itemModel, SettingItem settingsItem)
    {
        switch (settingsItem.FieldType)
        {
            case FieldTypes.String:
                // The keyboard is numeric only for Numeric fields. A null result means cancel and
                // saves nothing, while an empty string is saved.
                var result = await new PromptBuilder()
                    .Title(settingsItem.Header)
                    .InitialValue(settingsItem.Value?.ToString() ?? string.Empty)
                    .Accept(ApplyButton)
                    .Cancel(CancelButton)
                    .Keyboard(settingsItem.KeyboardType == KeyboardTypes.Numeric
                        ? Keyboard.Numeric
                        : Keyboard.Default)
                    .ShowAsync();

                if (result is not null)
                {
                    settingsItem.Value = result;
                    itemModel.DisplayValue = result;
                    EnqueueSettingUpdate(settingsItem);
                }
                break;

            case FieldTypes.Action:
                // Action items whose header equals the localized IDFA or IMEI label copy their
                // value to the clipboard. Any other action item shows its value in an alert with
                // only a cancel button.
                var idfaPrefix = L10NProvider?.GetStringFor("idfa_prefix", "IDFA") ?? "IDFA";
                var imeiPrefix = L10NProvider?.GetStringFor("imei_prefix", "IMEI") ?? "IMEI";

                if (settingsItem.Header == idfaPrefix || settingsItem.Header == imeiPrefix)
                {
                    await Clipboard.SetTextAsync(settingsItem.Value?.ToString() ?? string.Empty);
                    const string defaultMessage = "The IMEI was copied to the clipboard";
                    var localizedMessage = L10NProvider?.GetStringFor("imei_was_copied", defaultMessage) ?? defaultMessage;
                    await ToastService.ShowSuccessAsync(localizedMessage);
                }
                else
                {
                    await new AlertBuilder()
                        .WithTitle(settingsItem.Header)
                        .WithMessage(settingsItem.Value?.ToString() ?? string.Empty)
                        .WithCancel(CancelButton)
                        .ShowAsync();
                }
                break;

            case FieldTypes.Selection:
                // With zero or one option there is nothing else to choose, so a warning replaces
                // the sheet.
                if (settingsItem.Options.Count <= 1)
                {
                    ToastService.ShowWarningAsync(GetLocalizedString("no_other_variants", "No other variants"));
                    break;
                }

                var selected = await new ActionSheetBuilder()
                    .WithTitle(settingsItem.Header)
                    .WithCancel(CancelButton)
                    .AddButtons(settingsItem.Options.ToArray())
                    .ShowAsync();

                // The sheet returns the text of the pressed button, so any text other than the
                // cancel label is saved as the new value.
                if (selected != CancelButton)
                {
                    settingsItem.Value = selected;
                    itemModel.DisplayValue = selected;
                    EnqueueSettingUpdate(settingsItem);
                }
                break;
        }
    }

    /// <summary>
    /// Every edit path reaches persistence only through this method, so saves run in the order they
    /// were made.
    /// </summary>
    private void EnqueueSettingUpdate(SettingItem item)
    {
        Logger?.Debug($"Queue SaveSetting: {item.Header} = {item.Value}");
        _settingsQueue.Enqueue(item);
    }

    private async Task RequestSettingsItemsAsync()
    {
        // A rebuild, so hidden items that were revealed are shown again when the page reappears.
        await Task.Run(RebuildTableItems);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            FillGroupsList();
        });
    }

    #endregion

    #region UI Helpers

    /// <summary>
    /// Keeps each group's expanded state by matching the group id to the section header; new
    /// sections start expanded. Only ShowHiddenItems passes forceReset to replace the groups; other
    /// calls go through UpdateGroups.
    /// </summary>
    private void FillGroupsList(bool forceReset = false)
    {
        var groups = new List<Group>();

        foreach (var group in _tableItems)
        {
            var sectionItems = group.Value.ToArray();
            var mappedItems = sectionItems.Select((x, index) =>
                CreateSettingsItemModel(x, index, sectionItems.Length)).Cast<IGroupItem>().ToArray();

            var isExpanded = GroupsList?.FirstOrDefault(x => x.Id == group.Key)?.IsExpanded ?? true;

            var newGroup = new Group(group.Key, group.Key, isExpanded, mappedItems);

            // Handlers are attached before the group is added, so every rendered group routes taps
            // to this view model.
            GroupsList!.AttachHandlers(newGroup);
            groups.Add(newGroup);
        }

        if (forceReset)
            GroupsList!.SetGroups(groups);
        else
            GroupsList!.UpdateGroups(groups);
    }

    /// <summary>
    /// Rows are switches only for booleans. Every row except the last gets a divider, so with three
    /// items indexes 0 and 1 have one and 2 does not.
    /// </summary>
    private SettingsItemModel CreateSettingsItemModel(SettingItem item, int index, int sectionItemsCount)
    {
        return new SettingsItemModel(item.Header, item.Value)
        {
            Title = item.Header,
            TextColor = item.Hidden ? "#571E08" : "#000000",
            IsSwitch = item.FieldType == FieldTypes.Boolean,
            HasDivider = index < (sectionItemsCount - 1)
        };
    }

    /// <summary>
    /// Falls back to the default text when there is no provider or it returns null.
    /// </summary>
    private string GetLocalizedString(string key, string defaultMessage)
    {
        return L10NProvider?.GetStringFor(key, defaultMessage) ?? defaultMessage;
    }

    /// <summary>
    /// Hidden sections are fetched and merged on a worker, then the list is fully reset on the main
    /// thread. Only afterwards is the flag set that keeps them in later rebuilds.
    /// </summary>
    private async void ShowHiddenItems()
    {
        await Task.Run(() =>
        {
            var hiddenItems = SettingsPresenter?.ConstructHiddenSettingsItems()?
                                  .ToDictionary(x => x.Header,
                                      x => (IList<SettingItem>)x.SectionItems
                                          .Select(y => new SettingItem(y, true))
                                          .ToList())
                              ?? new Dictionary<string, IList<SettingItem>>();

            MergeTableItems(hiddenItems);
        });

        MainThread.BeginInvokeOnMainThread(() =>
        {
            FillGroupsList(true);
        });

        _showHiddenItems = true;
    }

    /// <summary>
    /// Hidden items are appended to a section with the same header; otherwise a new list is added
    /// under that header.
    /// </summary>
    private void MergeTableItems(
        IDictionary<string, IList<SettingItem>> hiddenItems)
    {
        foreach (var hidden in hiddenItems)
        {
            if (_tableItems.TryGetValue(hidden.Key, out var existing))
            {
                foreach (var item in hidden.Value)
                {
                    existing.Add(item);
                }
            }
            else
            {
                _tableItems[hidden.Key] = new List<SettingItem>(hidden.Value);
            }
        }
    }

    #endregion

    /// <summary>
    /// A mutable copy of the presenter's item with a Hidden flag. A null Options list becomes an
    /// empty list, so Options.Count is always usable.
    /// </summary>
    private class SettingItem : SettingsGroupItem
    {
        public bool Hidden { get; private set; }

        public SettingItem(SettingsGroupItem groupItem, bool hidden = false)
        {
            Header = groupItem.Header;
            Value = groupItem.Value;
            CanEdit = groupItem.CanEdit;
            HasDependencies = groupItem.HasDependencies;
            FieldType = groupItem.FieldType;
            KeyboardType = groupItem.KeyboardType;
            Options = groupItem.Options?.ToList() ?? new List<string>();
            Hidden = hidden;
        }

        /// <summary>
        /// Only booleans change. The value is stored as bool.ToString text, and an unparsable value
        /// counts as false, so the first toggle gives "True".
        /// </summary>
        public void Toggle()
        {
            if (FieldType == FieldTypes.Boolean)
            {
                var boolValue = !GetBoolValue();
                Value = boolValue.ToString();
            }
        }

        /// <summary>
        /// Returns false for non-boolean fields and for values that do not parse as true.
        /// </summary>
        public bool GetBoolValue() =>
            FieldType == FieldTypes.Boolean &&
            bool.TryParse(Value?.ToString(), out var parsed) &&
            parsed;
    }
}
