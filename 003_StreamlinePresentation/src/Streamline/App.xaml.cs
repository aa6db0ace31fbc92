using Streamline.Presentation.UI.Pages;
using Zenralix.Interfaces.Components.Services.Authorization;

namespace Streamline;

/// <summary>
/// The app: its resources, and its window, which shows the login page while no user is logged in
/// and the shell with the tabs once one is.
/// </summary>
public partial class App : Application
{
    private readonly IAuthorizationService _authorizationService;

    public App()
    {
        InitializeComponent();
        _authorizationService = MauiProgram.Container.Get<IAuthorizationService>();
        _authorizationService.AfterLoginUserAction = () => ShowPage(() => new AppShell());
        _authorizationService.AfterLogoutUserAction = () => ShowPage(() => new LoginPage());
    }

    protected override Window CreateWindow(IActivationState activationState) =>
        new(_authorizationService.IsUserLogged() ? new AppShell() : new LoginPage());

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
