using Streamline.Presentation.UI.Pages;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;

namespace Streamline;

/// <summary>
/// The app: its resources, and its window, which shows the login page while no user is logged in
/// and the shell with the tabs once one is. The scheduled background work (syncs, notifications,
/// position, release check) runs while a user is logged in.
/// </summary>
public partial class App : Application
{
    private readonly IAuthorizationService _authorizationService;
    private readonly ISchedulerConfigurator _schedulerConfigurator;

    /// <summary>
    /// Starts and stops of the scheduler, one after the other: its action list has no locking,
    /// and a start runs every action once before it returns.
    /// </summary>
    private Task _schedulerTurn = Task.CompletedTask;

    public App()
    {
        InitializeComponent();
        _authorizationService = MauiProgram.Container.Get<IAuthorizationService>();
        _schedulerConfigurator = MauiProgram.Container.Get<ISchedulerConfigurator>();
        _authorizationService.AfterLoginUserAction = () =>
        {
            Schedule(_schedulerConfigurator.StartScheduler);
            ShowPage(() => new AppShell());
        };
        _authorizationService.AfterLogoutUserAction = () =>
        {
            Schedule(_schedulerConfigurator.StopScheduler);
            ShowPage(() => new LoginPage());
        };
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        if (!_authorizationService.IsUserLogged())
            return new Window(new LoginPage());
        Schedule(_schedulerConfigurator.StartScheduler);
        return new Window(new AppShell());
    }

    private void Schedule(Action call) => _schedulerTurn = _schedulerTurn.ContinueWith(_ => call());

    /// <summary>
    /// Login and logout finish off the main thread; the page is swapped on it.
    /// </summary>
    private void ShowPage(Func<Page> create) =>
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (Windows.FirstOrDefault() is { } window)
                window.Page = create();
        });
}
