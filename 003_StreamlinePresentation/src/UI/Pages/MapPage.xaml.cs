/*
 * Hosts a map in a WebView and turns the view model's requests into UI actions: toasts, a loading
 * spinner, the legend, a hover toolbar and an action sheet. The constructor builds the WebView
 * bridge and gives it to a new view model, so both talk to the same WebView. OnAppearing attaches
 * the bridge, subscribes the page's handlers and then starts the view model. OnDisappearing
 * disposes the view model, detaches the bridge, clears the action-sheet flag and unsubscribes.
 * Most handlers can be raised off the UI thread, so they queue their work on the main thread.
 */
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls;
using Streamline.Presentation.UI.ViewModels;

namespace Streamline.Presentation.UI.Pages;

public partial class MapPage : ContentPage
{
    /// <summary>
    /// Static, so one logger is shared by every MapPage instance. Calls use ?. so a null logger
    /// only skips logging.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapPage>();
    private readonly IMapWebViewBridge _bridge;
    /// <summary>
    /// An int rather than a bool so Interlocked can test and set it atomically. 0 means no action
    /// sheet is open and 1 means one is showing.
    /// </summary>
    private int _isActionSheetOpen;

    /// <summary>
    /// Null if BindingContext holds anything other than a MapPageViewModel. Handlers that use !
    /// rely on the constructor having set it.
    /// </summary>
    private MapPageViewModel? ViewModel => BindingContext as MapPageViewModel;

    public MapPage(int coId, int viewId, int embeddedCoId, int recordId, int formId)
    {
        InitializeComponent();

        _bridge = new MapWebViewBridge();
        // The view model gets the same bridge instance the page attaches below, so map calls made
        // by the view model reach this page's WebView.
        BindingContext = new MapPageViewModel(coId, viewId, embeddedCoId, recordId, formId, _bridge);

        // Initialize the bridge with the WebView
        _bridge.Initialize(MapWebView);
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Attaches again because OnDisappearing detaches the bridge, and a page that is shown
        // again needs its WebView back.
        _bridge.Initialize(MapWebView);
        // Subscribed on every appearance, as OnDisappearing unsubscribes, so a page shown again
        // still gets the view model's requests.
        ViewModel!.ShowErrorRequested += ShowError;
        ViewModel.ShowInfoRequested += ShowInfo;
        ViewModel.DrawLegendRequested += OnDrawLegendRequested;
        ViewModel.BuildHoverToolsRequested += OnBuildHoverToolsRequested;
        ViewModel.LegendViewModel.VisibilityChanged += OnLegendVisibilityChanged;
        ViewModel.ShowPopupRequested += OnShowPopupRequested;
        ViewModel.StartLoadingRequested += OnStartLoadingRequested;
        ViewModel.StopLoadingRequested += OnStopLoadingRequested;
        // Called after the handlers are subscribed, so requests the view model raises while
        // starting up are not missed.
        ViewModel.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // The view model lets go of the map and the presenter each time the page disappears;
        // OnAppearing takes them again.
        ViewModel?.Dispose();
        _bridge.Detach();
        // Clears the flag in case the page leaves while a sheet is pending, so a later popup
        // request is not dropped.
        Interlocked.Exchange(ref _isActionSheetOpen, 0);
        UnsubscribeFromEvents();
    }

    private void OnSyncRequested(object? sender, EventArgs e)
    {
        // Reloads the map data through the view model's command. Nothing happens when there is no
        // view model.
        ViewModel?.LoadMapDataCommand.Execute(null);
    }

    private void UnsubscribeFromEvents()
    {
        try
        {
            if (ViewModel != null)
            {
                ViewModel.ShowErrorRequested -= ShowError;
                ViewModel.ShowInfoRequested -= ShowInfo;
                ViewModel.DrawLegendRequested -= OnDrawLegendRequested;
                ViewModel.BuildHoverToolsRequested -= OnBuildHoverToolsRequested;
                ViewModel.ShowPopupRequested -= OnShowPopupRequested;
                ViewModel.StartLoadingRequested -= OnStartLoadingRequested;
                ViewModel.StopLoadingRequested -= OnStopLoadingRequested;
                
                if (ViewModel.LegendViewModel != null)
                {
                    ViewModel.LegendViewModel.VisibilityChanged -= OnLegendVisibilityChanged;
                }
            }
        }
        catch (Exception ex)
        {
            Logger?.Error("Error unsubscribing from events: " + ex.Message);
        }
    }

    private void OnWebViewNavigated(object? sender, WebNavigatedEventArgs e)
    {
        // Only failures are logged. A successful navigation needs no action here.
        if (e.Result != WebNavigationResult.Success)
        {
            Logger?.Error($"WebView navigation failed: {e.Result}");
        }
    }

    private void ShowError(string message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ToastService.ShowErrorAsync(message);
        });
    }

    private void ShowInfo(string message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ToastService.ShowInfoAsync(message);
        });
    }

    private void OnStartLoadingRequested(string message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Falls back to a default text when the view model passes a null message.
            SpinnerService.Instance.ShowSpinner(message ?? "Loading map...");
        });
    }

    private void OnStopLoadingRequested()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            SpinnerService.Instance.HideSpinner();
        });
    }

    private void OnDrawLegendRequested(IList<GeoLegendSection> sections)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ViewModel!.LegendViewModel.LoadLegend(sections);
        });
    }

    private void OnLegendVisibilityChanged(object? sender, VisibilityChangedEventArgs e)
    {
        // Both id sequences are copied to lists on the raising thread, so the queued UI work gets
        // fixed lists instead of lazily read sequences.
        var visibleIds = e.VisibleIds.ToList();
        var hiddenIds = e.HiddenIds.ToList();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            ViewModel!.UpdateFeatureVisibility(visibleIds, hiddenIds);
        });
    }

    private void OnBuildHoverToolsRequested(IList<IList<HoverToolsItem>> sections)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            RebuildHoverToolbar(sections);
        });
    }

    private void RebuildHoverToolbar(IList<IList<HoverToolsItem>> sections)
    {
        // Rebuilds the toolbar from scratch each time, so removed tools disappear. The toolbar is
        // hidden when every section is empty.
        HoverToolbarSections.Children.Clear();
        HoverToolbarSections.IsVisible = sections.Any(s => s.Count > 0);

        foreach (var section in sections)
        {
            // Empty sections are skipped, so they add no empty bordered box.
            if (section.Count == 0) continue;

            var sectionStack = new VerticalStackLayout { Spacing = 0 };

            for (int i = 0; i < section.Count; i++)
            {
                // A thin separator goes between items but not before the first one. For example, a
                // section with 3 items gets 2 separators, which makes 5 children.
                if (i > 0)
                {
                    sectionStack.Children.Add(new BoxView
                    {
                        HeightRequest = 0.5,
                        BackgroundColor = Color.FromArgb("#666666"),
                        Opacity = 0.4,
                        HorizontalOptions = LayoutOptions.Fill
                    });
                }

                var item = section[i];
                var icon = GetHoverToolIcon(item.Type);

                var iconLabel = new Label
                {
                    Text = icon,
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 18,
                    TextColor = Color.FromArgb("#898989"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var button = new Grid
                {
                    WidthRequest = 36,
                    HeightRequest = 36,
                    BackgroundColor = item.IsChecked
                        ? Color.FromArgb("#3c3c434c")
                        : Colors.Transparent,
                    Opacity = item.IsEnabled ? 1.0 : 0.5
                };
                button.Children.Add(iconLabel);

                if (item.IsEnabled)
                {
                    var capturedItem = item;
                    button.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => capturedItem.Action?.Invoke())
                    });
                }

                sectionStack.Children.Add(button);
            }

            // Wrap section in bordered container
            var sectionBorder = new Border
            {
                WidthRequest = 36,
                BackgroundColor = Color.FromArgb("#E7E7E7"),
                Stroke = new SolidColorBrush(Color.FromArgb("#666666")),
                StrokeThickness = 0.1,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(4) },
                Shadow = new Shadow
                {
                    Brush = Brush.Black,
                    Opacity = 0.3f,
                    Radius = 8,
                    Offset = new Point(0, 2)
                },
                Content = sectionStack
            };

            HoverToolbarSections.Children.Add(sectionBorder);
        }
    }

    /// <summary>
    /// Maps each tool type to a glyph in the font set on the label. Any other type gets a default
    /// glyph.
    /// </summary>
    private static string GetHoverToolIcon(HoverToolType type) => type switch
    {
        HoverToolType.DrawPoint => "\uf3c5",       // location-dot
        HoverToolType.DrawLine => "\uf5ee",        // draw-polygon
        HoverToolType.ToggleSnapping => "\uf076",  // magnet
        HoverToolType.RemoveSelected => "\uf1f8",  // trash
        HoverToolType.ShowContextMenu => "\uf142", // ellipsis-vertical
        _ => "\uf128"
    };

    private void OnShowPopupRequested(Coordinates coords, IList<MapActionItemContext> actions)
    {
        Logger?.Debug($"ShowPopup requested at ({coords.Longitude:F5}, {coords.Latitude:F5}) with {actions.Count} actions");

        // Atomic gate: only the caller that changes the flag from 0 to 1 continues. A request that
        // comes while a sheet is showing is dropped, not queued.
        if (Interlocked.CompareExchange(ref _isActionSheetOpen, 1, 0) != 0)
        {
            Logger?.Warn("Action sheet already open, ignoring duplicate request");
            return;
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                var actionNames = actions.Select(a => a.Name).ToArray();
                // The sheet has no title and no destructive button. The action names are its
                // choices.
                var result = await DisplayActionSheet(null, "Cancel", null, actionNames);

                // A dismissed sheet can return null. Both null and Cancel end without running any
                // action.
                if (result != "Cancel" && result != null)
                {
                    // Actions are matched by name, so if two share a name, the first in the list
                    // is the one that runs.
                    var selectedAction = actions.FirstOrDefault(a => a.Name == result);
                    if (selectedAction != null)
                    {
                        Logger?.Debug($"Action selected: {selectedAction.Name} (ID: {selectedAction.Id})");
                        selectedAction.OnActionSelect?.Invoke(selectedAction.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.Error("Error showing popup: " + ex.Message + " " + ex.StackTrace, ex);
            }
            finally
            {
                // Runs after the sheet closes, even if a selected action throws, so later popup
                // requests are accepted again.
                Interlocked.Exchange(ref _isActionSheetOpen, 0);
            }
        });
    }
}
