/*
 * Settings page that creates its own view model and binds both the page and its title-bar control
 * to it. While the page is visible, it forwards toolbar action ids from that control to the view
 * model's command, and it passes appearing and disappearing to the view model.
 */
using Microsoft.Maui.Controls;
using Streamline.Presentation.UI.ViewModels;

namespace Streamline.Presentation.UI.Pages
{
    public partial class SettingsPage : ContentPage
    {
        private readonly SettingsViewModel _viewModel;

        public SettingsPage()
        {
            InitializeComponent();

            _viewModel = new SettingsViewModel();
            BindingContext = _viewModel;

            // Bind nav control as well
            if (NavigationTitleViewControl != null)
                NavigationTitleViewControl.BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (NavigationTitleViewControl != null)
            {
                // Keep bindings fresh
                NavigationTitleViewControl.BindingContext = _viewModel;

                // Toolbar action events
                NavigationTitleViewControl.ActionInvoked -= OnActionInvoked;
                // Removing the handler first keeps repeated appearances from attaching it twice,
                // which would run the command twice per tap.
                NavigationTitleViewControl.ActionInvoked += OnActionInvoked;
            }

            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Detaching here stops taps from reaching the view model while the page is hidden.
            if (NavigationTitleViewControl != null)
                NavigationTitleViewControl.ActionInvoked -= OnActionInvoked;

            _viewModel.OnDisappearing();

            base.OnDisappearing();
        }

        private void OnActionInvoked(object? sender, int actionId)
        {
            // The action id becomes the command parameter; if the command is null, the tap is
            // ignored.
            _viewModel.ToolbarActionTappedCommand?.Execute(actionId);
        }
    }
}
