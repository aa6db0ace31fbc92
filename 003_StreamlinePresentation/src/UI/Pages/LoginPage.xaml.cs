using System.Windows.Input;
using Streamline.Presentation.Helpers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Presenters.ChangePassword;
using Zenralix.Interfaces.Presenters.ForgotPassword;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// The app's first page while no user is logged in: login and password against the server, with
/// the server's login text and its error message, or the last user again (offline when the server
/// cannot be reached), or over the single sign-on page of the SSO settings in the phone's browser;
/// a new password when the server asks for one, a forgotten one reset by e-mail, and the settings.
/// Once a user is logged in the app shows its shell in this page's place.
/// </summary>
public partial class LoginPage : ContentPage
{
    /// <summary>
    /// The server's text for a sign-in it refuses until the password is changed (status 20).
    /// </summary>
    private const string MustChangePasswordMessage = "Please change password";

    /// <summary>
    /// Where the single sign-on page sends the browser back to the app (as redirect_uri), with the
    /// token in access_token.
    /// </summary>
    private const string SsoCallbackUrl = "streamline://sso";

    private readonly IAuthorizationService _authorizationService;
    private readonly IChangePasswordPresenter _changePasswordPresenter;
    private readonly IForgotPasswordPresenter _forgotPasswordPresenter;
    private readonly IL10NProvider _l10N;
    private readonly ISsoSettings _ssoSettings;
    private string _changePasswordFailure;
    private string _userName;
    private string _password;
    private string _errorMessage;
    private bool _isSigningIn;

    public LoginPage()
    {
        _authorizationService = MauiProgram.Container.Get<IAuthorizationService>();
        _l10N = MauiProgram.Container.Get<IL10NProvider>();
        Title = _l10N.GetStringFor("sign_in", "Sign in");
        _userName = _authorizationService.LastLoggedUserName;
        SignInCommand = new Command(async () => await SignInAsync(() => _authorizationService.Login(UserName ?? string.Empty, Password ?? string.Empty)));
        LastUserCommand = new Command(async () => await SignInAsync(() => _authorizationService.LoginAsLastUser()));
        _ssoSettings = MauiProgram.Container.Get<ISsoSettings>();
        SsoCommand = new Command(async () => await SignInOverSsoAsync());
        _changePasswordPresenter = MauiProgram.Container.Get<IChangePasswordPresenter>();
        _changePasswordPresenter.FailChangePassword = message => _changePasswordFailure = message ?? string.Empty;
        _forgotPasswordPresenter = MauiProgram.Container.Get<IForgotPasswordPresenter>();
        _forgotPasswordPresenter.ShowSpinner = _ => IsSigningIn = true;
        _forgotPasswordPresenter.HideSpinner = () => MainThread.BeginInvokeOnMainThread(() => IsSigningIn = false);
        _forgotPasswordPresenter.ShowMessage = _forgotPasswordPresenter.ShowErrorMessage = message => _ = Alert(ForgotPasswordText, message);

        InitializeComponent();
        BindingContext = this;
    }

    public string LoginMessage => _authorizationService.LoginMessage;

    public bool HasLoginMessage => !string.IsNullOrEmpty(LoginMessage);

    public string UserNamePlaceholder => _l10N.GetStringFor("login", "Login");

    public string PasswordPlaceholder => _l10N.GetStringFor("password", "Password");

    public string SignInText => Title;

    public string SettingsText => _l10N.GetStringFor("settings", "Settings");

    public string ChangePasswordText => _l10N.GetStringFor("change_password", "Change password");

    public string ForgotPasswordText => _l10N.GetStringFor("forgot_password", "Forgot password?");

    /// <summary>
    /// The last user by name (and role) when this run knows them, else by login.
    /// </summary>
    public string LastUserText
    {
        get
        {
            var name = $"{_authorizationService.LastLoggedName} {_authorizationService.LastLoggedSurname}".Trim();
            if (string.IsNullOrEmpty(name))
                name = _authorizationService.LastLoggedUserName;
            if (!string.IsNullOrEmpty(_authorizationService.LastLoggedRole))
                name += $" ({_authorizationService.LastLoggedRole})";
            return $"{_l10N.GetStringFor("continue_as", "Continue as")} {name}";
        }
    }

    public bool HasLastUser => !string.IsNullOrEmpty(_authorizationService.LastLoggedUserName);

    public bool SsoEnabled => _ssoSettings.SsoCustomEnabled;

    public string SsoText => _ssoSettings.SsoCustomName;

    public string SsoIcon => _ssoSettings.SsoCustomIcon;

    public bool ShowUserNamePassword => !_ssoSettings.HideUserNamePassword;

    public bool ShowForgotPassword => _ssoSettings.ForgotPassword;

    public ICommand SsoCommand { get; }

    public ICommand SignInCommand { get; }

    public ICommand LastUserCommand { get; }

    public string UserName
    {
        get => _userName;
        set
        {
            _userName = value;
            OnPropertyChanged();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            OnPropertyChanged();
        }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            _errorMessage = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasErrorMessage));
            OnPropertyChanged(nameof(MustChangePassword));
        }
    }

    public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

    public bool MustChangePassword => ErrorMessage == MustChangePasswordMessage;

    public bool IsSigningIn
    {
        get => _isSigningIn;
        private set
        {
            _isSigningIn = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Shows the SSO settings as they are now: they change on the settings page.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        foreach (var name in new[] { nameof(SsoEnabled), nameof(SsoText), nameof(SsoIcon), nameof(ShowUserNamePassword), nameof(ShowForgotPassword) })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// The settings, which can be changed only while no user is logged in (the server's address
    /// among them).
    /// </summary>
    private void OnSettingsClicked(object sender, EventArgs e) => _ = Navigation.PushModalAsync(new SettingsPage());

    /// <summary>
    /// The old password and the new one twice for the login typed; once the presenter has changed
    /// it (no failure reported) the user signs in with the new password, else its message shows.
    /// </summary>
    private async void OnChangePasswordClicked(object sender, EventArgs e)
    {
        var oldPassword = await Prompt(_l10N.GetStringFor("old_password", "Old password")).ShowAsync();
        var newPassword = oldPassword == null ? null : await Prompt(_l10N.GetStringFor("new_password", "New password")).ShowAsync();
        var confirm = newPassword == null ? null : await Prompt(_l10N.GetStringFor("confirm_password", "Confirm new password")).ShowAsync();
        if (confirm == null)
            return;

        _changePasswordFailure = null;
        await SignInAsync(() =>
        {
            _changePasswordPresenter.ChangePasswordUnsignedUser(UserName ?? string.Empty, oldPassword, newPassword, confirm);
            if (_changePasswordFailure == null)
                _authorizationService.Login(UserName, newPassword);
        });
        if (_changePasswordFailure != null)
            await Alert(ChangePasswordText, _changePasswordFailure);
    }

    /// <summary>
    /// The e-mail for the reset; the presenter shows the server's answer through Alert.
    /// </summary>
    private async void OnForgotPasswordClicked(object sender, EventArgs e)
    {
        var email = await Prompt(_l10N.GetStringFor("email", "E-mail")).Keyboard(Keyboard.Email).ShowAsync();
        if (email != null)
            _forgotPasswordPresenter.ResetPassword(email);
    }

    /// <summary>
    /// Opens the single sign-on page in the phone's browser and signs in with the token the page
    /// sends back to the app; closing the browser leaves the page as it was.
    /// </summary>
    private async Task SignInOverSsoAsync()
    {
        var url = _ssoSettings.SsoCustomAuthUrl;
        WebAuthenticatorResult result;
        try
        {
            result = await WebAuthenticator.Default.AuthenticateAsync(
                new Uri($"{url}{(url.Contains('?') ? '&' : '?')}redirect_uri={Uri.EscapeDataString(SsoCallbackUrl)}"),
                new Uri(SsoCallbackUrl));
        }
        catch (TaskCanceledException)
        {
            return;
        }

        await SignInAsync(() => _authorizationService.Login(result.AccessToken));
    }

    private PromptBuilder Prompt(string title) =>
        new PromptBuilder().Title(title).Accept(_l10N.GetStringFor("ok", "OK")).Cancel(_l10N.GetStringFor("cancel", "Cancel"));

    private Task Alert(string title, string message) =>
        new AlertBuilder().WithTitle(title).WithMessage(message).WithCancel(_l10N.GetStringFor("ok", "OK")).ShowAsync();

    /// <summary>
    /// Signs in off the main thread; on failure shows the server's message (the login text may have
    /// come with the reply).
    /// </summary>
    private async Task SignInAsync(Action signIn)
    {
        if (IsSigningIn)
            return;

        IsSigningIn = true;
        ErrorMessage = null;
        try
        {
            await Task.Run(signIn);
        }
        finally
        {
            IsSigningIn = false;
        }

        if (_authorizationService.IsUserLogged())
            return;
        ErrorMessage = _authorizationService.LoginErrorMessage ?? _l10N.GetStringFor("login_failed", "Sign-in failed");
        OnPropertyChanged(nameof(LoginMessage));
        OnPropertyChanged(nameof(HasLoginMessage));
    }
}
