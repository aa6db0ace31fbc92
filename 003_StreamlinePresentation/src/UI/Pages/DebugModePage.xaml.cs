/*
 * Lists the debug-mode entries a presenter supplies and runs an entry's sync action when it is
 * tapped or picked from a dialog. Each appearance resolves the presenter and localization once,
 * subscribes to the data event, installs dialog and toast callbacks, then requests data. Data is
 * copied into Items on the main thread; on leaving, the event is unsubscribed and the dialog and
 * warning callbacks become no-ops.
 */
using Streamline.Presentation.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Presenters.DebugMode;
using Zenralix.Interfaces.Presenters.DebugMode.Beans;
using Zenralix.Interfaces.Presenters.DebugMode.EventsArgs;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Streamline.Presentation.UI.Pages;

public partial class DebugModePage : ContentPage
{
    private IDebugModePresenter? _presenter;
    private IL10NProvider? _l10N;

    public string PageTitle => _l10N?.GetStringFor("debug_mode", "Debug Mode") ?? "Debug Mode";

    private static Zenralix.Interfaces.DependencyInjection.IDependencyInjection DiContainer
        => MauiProgram.Container;

    public ObservableCollection<DebugModeItemViewModel> Items { get; } = new();
    public ICommand ItemTappedCommand { get; }

    public DebugModePage()
    {
        InitializeComponent();
        // The page is its own binding source, so the XAML binds to Items, PageTitle and
        // ItemTappedCommand.
        BindingContext = this;
        ItemTappedCommand = new Command<DebugModeItemViewModel>(OnItemTapped);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // If the container yields no presenter, the early return leaves the page empty.
        _presenter ??= DiContainer?.Get<IDebugModePresenter>();
        _l10N ??= DiContainer?.Get<IL10NProvider>();

        if (_presenter == null) return;

        // Added on every appearance and balanced by the removal in OnDisappearing, so the handler
        // is never attached twice.
        _presenter.DebugModeData += OnDebugModeDataEvent;

        _presenter.ShowChooseCoMetaDialog = (items) =>
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var cancel = _l10N?.GetStringFor("cancel", "Cancel") ?? "Cancel";
                var options = items.Select(i => i.Header).ToArray();
                var chosen = await DisplayActionSheet(null, cancel, null, options);

                // Null when the sheet is dismissed.
                if (chosen == null || chosen == cancel) return;
                // With duplicate headers, the first matching item runs.
                items.FirstOrDefault(i => i.Header == chosen)?.SyncAction?.Invoke();
            });

        _presenter.ShowWarningToast = (s) => ToastService.ShowWarningAsync(s);

        _presenter.ShowToast = (s) => ToastService.ShowInfoAsync(s);

        _presenter.RequestDebugMode();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (_presenter == null) return;
        _presenter.DebugModeData -= OnDebugModeDataEvent;
        _presenter.ShowChooseCoMetaDialog = _ => { };
        _presenter.ShowWarningToast = _ => { };
    }

    private void OnDebugModeDataEvent(object sender, DebugModeArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Items.Clear();
            var modelItems = e.Value;
            for (int i = 0; i < modelItems.Count; i++)
                Items.Add(new DebugModeItemViewModel(modelItems[i], i < modelItems.Count - 1));
        });
    }

    private void OnItemTapped(DebugModeItemViewModel item)
    {
        item.SyncAction?.Invoke();
    }
}
