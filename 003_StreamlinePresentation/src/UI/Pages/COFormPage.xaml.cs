using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;
using Zenralix.Interfaces.Components.Logger;
using Streamline.Presentation.UI.ViewModels.COForm;
using CarouselView = Microsoft.Maui.Controls.CarouselView;
#if ANDROID
using AndroidX.RecyclerView.Widget;
#endif

namespace Streamline.Presentation.UI.Pages;

[QueryProperty(nameof(CoId), "coId")]
[QueryProperty(nameof(CiId), "ciId")]
[QueryProperty(nameof(ViewId), "viewId")]
[QueryProperty(nameof(AssociationFieldId), "associationFieldId")]
public partial class COFormPage : ContentPage
{
    private readonly COFormViewModel _viewModel;
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<COFormPage>();
    private bool _preRenderApplied;

    public int CoId
    {
        set
        {
            if (_viewModel.CoId == 0 && value != 0)
            {
                _viewModel.InitCoId(value);
            }
        }
    }

    public int CiId
    {
        set
        {
            if (_viewModel.CiId == 0 && value != 0)
            {
                _viewModel.InitCiId(value);
            }
        }
    }

    public int ViewId
    {
        set
        {
            if (_viewModel.ViewId == 0 && value != 0)
            {
                _viewModel.InitViewId(value);
            }
        }
    }

    /// <summary>
    /// The geo field through which the new record is associated with the selected map object.
    /// </summary>
    public int AssociationFieldId
    {
        set => _viewModel.InitAssociationFieldId(value);
    }

    public COFormPage() : this(0, 0, -1)
    {
    }

    public COFormPage(int coId, int ciId, int viewId = -1)
    {
        var swCtor = Stopwatch.StartNew();
        InitializeComponent();
        Logger?.Debug($"[PERF] Page XAML inflate {swCtor.ElapsedMilliseconds}ms");

        _viewModel = new COFormViewModel(coId, ciId, viewId);
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Logger?.Debug("[LOAD] Page.OnAppearing");
        BindingContext = _viewModel;

        // Liga as actions do NavigationTitleView ao ViewModel
        if (NavigationTitleViewControl != null)
        {
            NavigationTitleViewControl.BindingContext = _viewModel;
            NavigationTitleViewControl.ActionInvoked -= OnActionInvoked;
            NavigationTitleViewControl.ActionInvoked += OnActionInvoked;
        }

        // FormView CO2: abrir MapPage quando solicitado pelo ViewModel
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;

        _viewModel.OpenMapCo2Requested -= OnOpenMapCo2Requested;
        _viewModel.OpenMapCo2Requested += OnOpenMapCo2Requested;

        _viewModel.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Remove event handlers
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel.OpenMapCo2Requested -= OnOpenMapCo2Requested;

        if (NavigationTitleViewControl != null)
        {
            NavigationTitleViewControl.BindingContext = null;
            NavigationTitleViewControl.ActionInvoked -= OnActionInvoked;
        }

        _viewModel.OnDisappearing();

        // Clear BindingContext to prevent disposed ViewModel access on page reuse
        BindingContext = null;
    }

    private void OnActionInvoked(object? sender, int actionId)
    {
        _viewModel.ToolbarActionTappedCommand?.Execute(actionId);
    }

    /// <summary>
    /// Handler para abrir a MapPage fora do FormView (TAB CO2).
    /// </summary>
    private async void OnOpenMapCo2Requested(int coId, int viewId, int embeddedCoId, int recordId, int formId)
    {
        await Navigation.PushAsync(new MapPage(coId, viewId, embeddedCoId, recordId, formId));
    }

    private void OnFormCarouselCurrentItemChanged(object? sender, CurrentItemChangedEventArgs e)
    {
        // Only select the tab when the carousel shows a tab other than the selected one.
        if (e.CurrentItem is COFormTabViewModel tabViewModel &&
            _viewModel.SelectedTab != tabViewModel)
        {
            tabViewModel.SelectCommand?.Execute(null);
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(COFormViewModel.SelectedTab))
        {
            var tab = _viewModel.SelectedTab;
            if (tab is not null)
            {
                Logger?.Debug($"[TAB] Page.CurrentItem: {tab.Title}");
                FormCarousel.CurrentItem = tab;

#if ANDROID
                // Jump the native list straight to the selected tab, without an animated scroll.
                if (FormCarousel.Handler?.PlatformView is RecyclerView recyclerView)
                {
                    var index = _viewModel.Tabs?.IndexOf(tab) ?? -1;
                    if (index >= 0)
                    {
                        recyclerView.StopScroll();
                        recyclerView.ScrollToPosition(index);
                    }
                }
#endif
            }
            return;
        }

        if (e.PropertyName == nameof(COFormViewModel.IsLoading))
        {
            if (_viewModel.IsLoading)
            {
                _preRenderApplied = false;
            }
            else
            {
                TryApplyCarouselPreRender(_viewModel.Tabs?.Count ?? 0);
            }
        }
    }

    private void TryApplyCarouselPreRender(int tabCount)
    {
        if (_preRenderApplied) return;

        // IsLoading=false may arrive before the carousel handler is connected.
        // Without a handler, SetItemViewCacheSize would not exist — retry when it connects.
        if (FormCarousel.Handler is not null)
        {
            ApplyCarouselPreRender(tabCount);
        }
        else
        {
            var capturedTabCount = tabCount;
            FormCarousel.HandlerChanged += OnCarouselHandlerChanged;

            void OnCarouselHandlerChanged(object? s, EventArgs a)
            {
                FormCarousel.HandlerChanged -= OnCarouselHandlerChanged;
                if (FormCarousel.Handler is not null)
                {
                    ApplyCarouselPreRender(capturedTabCount);
                }
            }
        }
    }

    /// <summary>
    /// Raises RecyclerView.setItemViewCacheSize to the number of tabs, so the views of all tabs
    /// are kept alive. Applied once per load; reset when IsLoading turns true again.
    /// </summary>
    private void ApplyCarouselPreRender(int tabCount)
    {
        if (_preRenderApplied) return;
        _preRenderApplied = true;

#if ANDROID
        if (FormCarousel.Handler?.PlatformView is RecyclerView recyclerView)
        {
            recyclerView.SetItemViewCacheSize(tabCount);
        }
#endif
    }

}
