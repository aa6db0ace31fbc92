/*
 * A page that creates its own NotificationsViewModel, binds both itself and the navigation title
 * control to it, and passes toolbar action ids to the view model's command. Appearing starts the
 * view model, the ActionInvoked subscription and a pulsing skeleton; disappearing undoes each of
 * them.
 */
using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Pages;

public partial class NotificationsPage
{
    private readonly NotificationsViewModel _viewModel;
	
    public NotificationsPage()
    {
        InitializeComponent();
        _viewModel = new NotificationsViewModel();
        BindingContext = _viewModel;
        NavigationTitleViewControl.BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.OnAppearing();
        // Paired with the unsubscribe in OnDisappearing, so repeated appearances don't stack
        // duplicate handlers.
        NavigationTitleViewControl.ActionInvoked += OnActionInvoked;
        StartSkeletonAnimation();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        NavigationTitleViewControl.ActionInvoked -= OnActionInvoked;
        _viewModel.OnDisappearing();
        StopSkeletonAnimation();
    }

    private void OnActionInvoked(object? sender, int actionId)
    {
        _viewModel.ToolbarActionTappedCommand?.Execute(actionId);
    }

    private void StartSkeletonAnimation()
    {
        // Checked only once per appearance, so if loading hasn't begun yet, no pulse runs.
        if (!_viewModel.IsLoading)
            return;

        var pulse = new Animation();
        pulse.Add(0, 0.5, new Animation(v => SkeletonContainer.Opacity = v, 1, 0.4, Easing.SinOut));
        pulse.Add(0.5, 1, new Animation(v => SkeletonContainer.Opacity = v, 0.4, 1, Easing.SinIn));
        // Each 1200 ms cycle fades opacity from 1 to 0.4 over 600 ms and back, repeating while
        // SkeletonContainer stays visible.
        pulse.Commit(this, "skeletonPulse", length: 1200, repeat: () => SkeletonContainer.IsVisible);
    }

    private void StopSkeletonAnimation()
    {
        this.AbortAnimation("skeletonPulse");
        // Aborting can stop mid-fade, so full opacity is restored.
        SkeletonContainer.Opacity = 1;
    }
}
