using System;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.EventsArgs;
using Zenralix.Interfaces.Components.NetworkStatuses.Controllers;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Zenralix.Implementations.Components.Services.Authorization.Base;

/// <summary>
/// Signs the user in and out for the pages: shows the loading overlay, fetches the status texts,
/// the user list and the remote settings after an online sign-in, and reports the outcome through
/// LoginStateEvent. It also watches the network manager: a reply saying the session is no longer
/// valid makes it sign in again with the credentials in memory, and a reply saying the system has
/// expired is reported as a sign-in error.
/// </summary>
public class AuthorizationService : IAuthorizationService
{
    private const string SigningInMessage = "Signing in...";
    private const string SigningOutMessage = "Signing out...";
    private const string NoCredentialsMessage = "The session has expired. Please sign in again.";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<AuthorizationService>();

    private readonly IUserProfileController _userProfileController;
    private readonly IUserProfileModel _userProfileModel;
    private readonly INetManager _netManager;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly INetworkStatusController _networkStatusController;
    private readonly IResourcesSynchronisationService _resourcesSynchronisationService;

    /// <summary>
    /// Lets one expired-session reply at a time sign in again.
    /// </summary>
    private readonly object _renewSessionLocker = new();

    public AuthorizationService(
        IUserProfileController userProfileController,
        IUserProfileModel userProfileModel,
        INetManager netManager,
        IRemoteSettingsController remoteSettingsController,
        INetworkStatusController networkStatusController,
        IResourcesSynchronisationService resourcesSynchronisationService)
    {
        _userProfileController = userProfileController;
        _userProfileModel = userProfileModel;
        _netManager = netManager;
        _remoteSettingsController = remoteSettingsController;
        _networkStatusController = networkStatusController;
        _resourcesSynchronisationService = resourcesSynchronisationService;

        _netManager.NetOperationFinishedEvent += OnNetOperationFinished;
    }

    public Action AfterLoginUserAction { get; set; }
    public Action AfterLogoutUserAction { get; set; }

    public event EventHandler<LoadingMessageEventArgs> StartLoadingOverlayEvent;
    public event EventHandler StopLoadingOverlayEvent;
    public event EventHandler<StatesLoginEventArgs> LoginStateEvent;

    /// <summary>
    /// The text of the last failed sign-in, e.g. the server's "Incorrect login or password".
    /// </summary>
    public string LoginErrorMessage { get; private set; }

    /// <summary>
    /// The server's text for the sign-in page (login_text of the remote settings).
    /// </summary>
    public string LoginMessage => _remoteSettingsController.GetRemoteSettings().LoginText ?? string.Empty;

    public string LastLoggedUserName => _userProfileController.GetLastLoggedUserName() ?? string.Empty;

    public string LastLoggedName { get; private set; } = string.Empty;

    public string LastLoggedSurname { get; private set; } = string.Empty;

    public string LastLoggedRole { get; private set; } = string.Empty;

    /// <summary>
    /// Stays null: no page item is known to open after sign-in.
    /// </summary>
    public IPageItem StartPage { get; }

    public void Login(string token)
    {
        RunWithOverlay(SigningInMessage, () =>
        {
            _userProfileController.LoginToServer(token);
            FinishLogin();
        });
    }

    public void Login(string userName, string password)
    {
        RunWithOverlay(SigningInMessage, () =>
        {
            _userProfileController.LoginToServer(userName, password);
            FinishLogin();
        });
    }

    /// <summary>
    /// Signs in again as the last user with the stored password, offline when the server cannot
    /// be reached.
    /// </summary>
    public bool LoginAsLastUser()
    {
        var result = false;
        RunWithOverlay(SigningInMessage, () =>
        {
            _userProfileController.LoginAsLastUser();
            result = FinishLogin();
        });
        return result;
    }

    public bool IsUserLogged()
    {
        return _userProfileController.IsUserLogged();
    }

    /// <summary>
    /// Continues the last user's stored session, e.g. when the app starts again. False, with no
    /// error raised, when nobody has signed in on this device.
    /// </summary>
    public bool RestoreLastUser()
    {
        return _userProfileController.RestoreLastUser() && FinishLogin();
    }

    public void Logout()
    {
        RunWithOverlay(SigningOutMessage, () =>
        {
            _userProfileController.LogoutSync();
            LoginErrorMessage = null;
            AfterLogoutUserAction?.Invoke();
            RaiseLoginStateEvent(new StatesLoginEventArgs(States.Login.LoggedOut));
        });
    }

    /// <summary>
    /// Ends the session on the server and keeps the user signed in locally.
    /// </summary>
    public void CloseSession()
    {
        _userProfileController.CloseSessionSync();
    }

    /// <summary>
    /// Reports the outcome of the sign-in the controller has just finished.
    /// </summary>
    private bool FinishLogin()
    {
        if (!_userProfileController.IsUserLogged() || _userProfileController.NetErrorMessage != null)
        {
            LoginErrorMessage = _userProfileController.NetErrorMessage;
            RaiseLoginStateEvent(new StatesLoginEventArgs(States.Login.Error, LoginErrorMessage));
            return false;
        }

        LoginErrorMessage = null;
        var profile = _userProfileController.UserProfile;
        LastLoggedName = profile.UserName ?? string.Empty;
        LastLoggedSurname = profile.Surname ?? string.Empty;
        LastLoggedRole = profile.UserRole?.Name ?? string.Empty;

        SyncAfterLogin();
        AfterLoginUserAction?.Invoke();
        RaiseLoginStateEvent(new StatesLoginEventArgs(States.Login.LoggedIn));
        return true;
    }

    /// <summary>
    /// Status texts in the background; users and remote settings before the sign-in is reported,
    /// because the pages read the remote settings at once. Skipped after an offline sign-in.
    /// </summary>
    private void SyncAfterLogin()
    {
        if (_userProfileController.IsUserLoggedInOffline())
        {
            return;
        }

        _networkStatusController.SyncNetworkStatus();
        _resourcesSynchronisationService.SyncResources();
    }

    private void OnNetOperationFinished(object sender, NetManagerOperationEventArgs args)
    {
        switch (args.Status)
        {
            case NetOperation.Unauthorized:
                RenewSession(args.Session);
                break;
            case NetOperation.SystemHasExpired:
                Logger.Debug($"System has expired: {args.ErrorMessage}");
                LoginErrorMessage = args.ErrorMessage;
                RaiseLoginStateEvent(new StatesLoginEventArgs(States.Login.Error, args.ErrorMessage));
                break;
        }
    }

    /// <summary>
    /// Signs in again with the login and password in memory when the session a request was sent
    /// with is still the current one; when another reply has renewed it meanwhile, nothing is
    /// done. The network manager resends its queued requests with the new session after the next
    /// reply that ends without error: the sign-in reply itself arrives before the new session is
    /// set, so the fetches of SyncAfterLogin carry the resend.
    /// </summary>
    private void RenewSession(string requestSession)
    {
        lock (_renewSessionLocker)
        {
            if (!_userProfileController.IsUserLogged() ||
                (requestSession ?? string.Empty) != (_netManager.Session ?? string.Empty))
            {
                return;
            }

            var login = _userProfileModel.Login;
            var password = _userProfileModel.Password;
            Logger.Debug($"The session of user {_userProfileModel.Id} has expired, signing in again");
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
            {
                LoginErrorMessage = NoCredentialsMessage;
                RaiseLoginStateEvent(new StatesLoginEventArgs(States.Login.Error, LoginErrorMessage));
                return;
            }

            _userProfileController.LoginToServer(login, password);
            if (_userProfileController.NetErrorMessage != null)
            {
                LoginErrorMessage = _userProfileController.NetErrorMessage;
                RaiseLoginStateEvent(new StatesLoginEventArgs(States.Login.Error, LoginErrorMessage));
                return;
            }
        }

        SyncAfterLogin();
    }

    private void RunWithOverlay(string message, Action action)
    {
        StartLoadingOverlayEvent?.Invoke(this, new LoadingMessageEventArgs(message));
        try
        {
            action();
        }
        finally
        {
            StopLoadingOverlayEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    private void RaiseLoginStateEvent(StatesLoginEventArgs args)
    {
        LoginStateEvent?.Invoke(this, args);
    }
}
