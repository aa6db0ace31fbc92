/*
 * Keeps the tab carousel scrolled to the selected tab by listening for SelectedTab changes on the
 * bound COFormViewModel.
 */
using Streamline.Presentation.UI.ViewModels.COForm;
using System.ComponentModel;

namespace Streamline.Presentation.UI.Views;

public partial class TabsBarView : ContentView
{
    COFormViewModel? _vm;
    public TabsBarView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        // Detach from the previous view model first, so a replaced context stops driving this
        // view.
        if (_vm != null)
        {
            _vm.PropertyChanged -= OnVmPropertyChanged;
        }

        // Any other context type gives null, leaving the view unsubscribed.
        _vm = BindingContext as COFormViewModel;

        if (_vm != null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
        }

        base.OnBindingContextChanged();
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(COFormViewModel.SelectedTab))
        {
            var selected = _vm?.SelectedTab;
            // A null selection leaves the scroll position unchanged.
            if (selected != null)
            {
                // Desplaza hasta el tab seleccionado (sin animar)
                TabsCarousel.ScrollTo(selected, animate: false);
            }
        }
    }
}
