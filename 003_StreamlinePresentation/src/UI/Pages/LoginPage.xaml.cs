using System.Windows.Input;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Services.Authorization;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// The app's first page while no user is logged in: login and password against the server, with
/// the server's login text and its error message, or the last user again (offline when the server
/// cannot be reached); and the settings. Once a user is logged in the app shows its shell in this
/// page's place.
/// </summary>
public partial class LoginPage : ContentPage
{
    private readonly IAuthorizationService _authorizationService;
    private readonly IL10NProvider _l10N;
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

        InitializeComponent();
        BindingContext = this;
    }

    public string LoginMessage => _authorizationService.LoginMessage;

    public bool HasLoginMessage => !string.IsNullOrEmpty(LoginMessage);

    public string UserNamePlaceholder => _l10N.GetStringFor("login", "Login");

    public string PasswordPlaceholder => _l10N.GetStringFor("password", "Password");

    public string SignInText => Title;

    public string SettingsText => _l10N.GetStringFor("settings", "Settings");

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
        }
    }

    public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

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
    /// The settings, which can be changed only while no user is logged in (the server's address
    /// among them).
    /// </summary>
    private void OnSettingsClicked(object sender, EventArgs e) => _ = Navigation.PushModalAsync(new SettingsPage());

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
