using System;
using Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Services.Time;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Controllers;

/// <summary>
/// Signs the user in and out, online with the server or offline from the stored profile, and
/// changes or resets the password. Every call blocks until the server has answered. Sign-in
/// results are raised through LoginStateChangeEvent, password changes through
/// ResourceAccessStatusChangeEvent; NetErrorMessage holds the text of the last failure.
/// </summary>
public class UserProfileControllerStandard : IUserProfileController
{
    private const string HttpParams = "params";
    private const string HttpCommandLogin = "users/login";
    private const string HttpCommandLogout = "users/logout";
    private const string HttpCommandChangePassword = "users/change_password";
    private const string HttpCommandForgotPassword = "users/forgot_password";

    private const int DefaultPortionSize = 1048576;

    private const string NoConnectionMessage = "No connection to the server";
    private const string WrongReplyMessage = "The server sent no user profile";
    private const string NeverSignedInMessage = "This user has not signed in on this device yet";
    private const string PasswordNotSavedMessage = "The password is not saved on this device";
    private const string IncorrectLoginMessage = "Incorrect login or password";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<UserProfileControllerStandard>();

    private readonly IUserProfileModel _model;
    private readonly INetManager _netManager;
    private readonly INetworkSettings _networkSettings;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly ISettings _settings;
    private readonly IUserProfileSettings _userProfileSettings;
    private readonly IServerTimeService _serverTimeService;
    private readonly IDbConfig _dbConfig;

    private string _deviceIdentifier;
    private string _deviceModel;
    private bool _isLoggedInOffline;

    public UserProfileControllerStandard(
        IUserProfileModel model,
        INetManager netManager,
        INetworkSettings networkSettings,
        IRequestParamsData requestParamsData,
        IParserFactory requestParserBuilder,
        ISettings settings,
        IUserProfileSettings userProfileSettings,
        IServerTimeService serverTimeService,
        IDbConfig dbConfig)
    {
        _model = model;
        _netManager = netManager;
        _networkSettings = networkSettings;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _settings = settings;
        _userProfileSettings = userProfileSettings;
        _serverTimeService = serverTimeService;
        _dbConfig = dbConfig;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatesLoginEventArgs> LoginStateChangeEvent;

    public string NetErrorMessage { get; private set; }

    /// <summary>
    /// The model itself, never null; its Id is 0 while nobody is signed in.
    /// </summary>
    public IUserProfileModelReadOnly UserProfile => _model;

    public string DeviceIdentifier
    {
        set => _deviceIdentifier = value;
    }

    public string DeviceModel
    {
        set => _deviceModel = value;
    }

    /// <summary>
    /// Kept by the network manager, which sends it with every request.
    /// </summary>
    public string VersionData
    {
        get => _netManager.VersionData;
        set => _netManager.VersionData = value;
    }

    /// <summary>
    /// True when the last online sign-in was this user's first on this device.
    /// </summary>
    public bool IsFirstLogin { get; private set; }

    public string OperatingSystem { get; set; } = string.Empty;

    public long VersionChangedOn { get; set; }

    public bool IsUserLogged()
    {
        return _model.Id > 0;
    }

    public bool IsUserLoggedInOffline()
    {
        return IsUserLogged() && _isLoggedInOffline;
    }

    /// <param name="token">authentication token, send when redirect from registration</param>
    public void LoginToServer(string token)
    {
        var login = CreateParams<UserLoginStandard>(null, null);
        login.SsoToken = token;
        Login(login);
    }

    public void LoginToServer(string userName, string password, string otpToken = null, string otpCode = null)
    {
        var login = CreateParams<UserLoginStandard>(userName, password);
        login.OtpToken = otpToken;
        login.OtpCode = otpCode;
        Login(login);
    }

    /// <summary>
    /// Signs in with the stored profile of userLogin when userPassword matches its stored
    /// password. The stored session is kept, so requests go on with it once the server is
    /// reachable.
    /// </summary>
    public bool LoginOffline(string userLogin, string userPassword, out string errMsg)
    {
        NetErrorMessage = null;
        errMsg = RestoreCheckingPassword(userLogin, userPassword);
        if (errMsg != null)
        {
            NetErrorMessage = errMsg;
            RaiseLoginStateChangeEvent(new StatesLoginEventArgs(States.Login.Error, errMsg));
            return false;
        }

        StartSession(false, true);
        return true;
    }

    /// <summary>
    /// Makes the last user's stored profile and session current again without the network or a
    /// password, as after a restart of the app without logging out.
    /// </summary>
    public bool RestoreLastUser()
    {
        NetErrorMessage = null;
        if (!_model.RestoreLastLoggedUser())
        {
            NetErrorMessage = NeverSignedInMessage;
            return false;
        }

        StartSession(false, false);
        return true;
    }

    /// <summary>
    /// Signs in again as the last user with the stored password: with the server when it can be
    /// reached, otherwise (or when it cannot be reached after all) offline.
    /// </summary>
    public bool LoginAsLastUser()
    {
        NetErrorMessage = null;
        if (!_model.RestoreLastLoggedUser())
        {
            NetErrorMessage = NeverSignedInMessage;
            RaiseLoginStateChangeEvent(new StatesLoginEventArgs(States.Login.Error, NetErrorMessage));
            return false;
        }

        var login = _model.Login;
        var password = _model.Password;
        _model.ClearUserProfileData();

        if (!_netManager.IsOffline && !string.IsNullOrEmpty(password))
        {
            var status = Login(CreateParams<UserLoginStandard>(login, password));
            if (status != NetOperation.Offline && status != NetOperation.Fail &&
                status != NetOperation.Timeout && status != NetOperation.HttpError &&
                status != NetOperation.ServerError)
            {
                // The server answered: its verdict stands.
                return status == NetOperation.Ok;
            }
        }

        return LoginOffline(login, password, out _);
    }

    public string GetLastLoggedUserName()
    {
        return _userProfileSettings.LastLoggedUserName;
    }

    public void Logout()
    {
        LogoutSync();
    }

    /// <summary>
    /// Ends the session on the server when there is one and signs out locally whatever the
    /// server answers. The stored profile stays for a later offline sign-in.
    /// </summary>
    public ResourceOperationResult LogoutSync()
    {
        var result = CloseSessionSync();

        _model.ClearUserProfileData();
        _netManager.Session = string.Empty;
        _isLoggedInOffline = false;
        RaiseLoginStateChangeEvent(new StatesLoginEventArgs(States.Login.LoggedOut));
        return result;
    }

    /// <summary>
    /// Ends the session on the server and keeps the local sign-in.
    /// </summary>
    public ResourceOperationResult CloseSessionSync()
    {
        if (string.IsNullOrEmpty(_netManager.Session))
        {
            return new ResourceOperationResult(0, ResourceAccess.Ok);
        }

        var reply = Perform(HttpCommandLogout, new object());
        return ToResult(reply);
    }

    /// <summary>
    /// Changes the signed-in user's password. On success the user signs in again with the new
    /// password, so the session and the stored password follow it.
    /// </summary>
    public void ChangePassword(string newPassword)
    {
        NetErrorMessage = null;
        var login = _model.Login;
        var status = SendChangePassword(login, _model.Password, newPassword);
        if (status == ResourceAccess.Ok)
        {
            LoginToServer(login, newPassword);
        }

        RaiseResourceAccessStatusChangeEvent(new StatusesResourceAccessEventArgs(status));
    }

    /// <summary>
    /// Changes the password of a user who is not signed in, e.g. after the server answered the
    /// sign-in with "must change password". The user then signs in with the new password.
    /// </summary>
    public void ChangePasswordUnsignedUser(string login, string oldPassword, string newPassword)
    {
        NetErrorMessage = null;
        var status = SendChangePassword(login, oldPassword, newPassword);
        RaiseResourceAccessStatusChangeEvent(new StatusesResourceAccessEventArgs(status));
    }

    /// <summary>
    /// Asks the server to send password reset instructions to the e-mail address.
    /// </summary>
    public ResourceOperationResult ResetPassword(string email)
    {
        NetErrorMessage = null;
        var forgotPassword = new UserForgotPasswordStandard
        {
            Device = _deviceIdentifier,
            Email = email?.Trim(),
        };

        var result = ToResult(Perform(HttpCommandForgotPassword, forgotPassword));
        if (result.Status != ResourceAccess.Ok)
        {
            NetErrorMessage = result.ErrorMessage;
        }

        return result;
    }

    /// <summary>
    /// The profile is stored at every sign-in, so there is no other state to save.
    /// </summary>
    public void SaveState()
    {
    }

    /// <summary>
    /// Nothing calls it and the server command for shifts is not known here.
    /// </summary>
    public void Shift(ShiftStatus shiftStatus)
    {
        throw new NotSupportedException("The server command for shifts is not known");
    }

    /// <summary>
    /// Nothing calls it and the server command for push notifications is not known here.
    /// </summary>
    public ResourceOperationResult RestartPushNotifications()
    {
        throw new NotSupportedException("The server command for push notifications is not known");
    }

    private NetOperation Login(UserLogin loginParams)
    {
        NetErrorMessage = null;
        var reply = Perform(HttpCommandLogin, loginParams);
        if (reply.Status != NetOperation.Ok)
        {
            return FailLogin(reply.Status, ErrorMessageOf(reply));
        }

        var data = reply.GetParsData<UserProfileDataStandard>();
        if (data == null || data.Id <= 0)
        {
            return FailLogin(NetOperation.Fail, WrongReplyMessage);
        }

        // The reply carries no password; it is kept for a new sign-in when the session expires.
        data.Password = loginParams.Password;
        data.Login ??= loginParams.Login;

        _serverTimeService.SetCurrentPortalTime(data.ServerTime);
        _model.SetUserProfileData(data);
        StartSession(true, false);
        return NetOperation.Ok;
    }

    private NetOperation FailLogin(NetOperation status, string message)
    {
        Logger.Debug($"Login failed: {status} {message}");
        NetErrorMessage = message;
        RaiseLoginStateChangeEvent(new StatesLoginEventArgs(States.Login.Error, message));
        return status;
    }

    /// <summary>
    /// Null when the stored password of userLogin matches; the error text otherwise, and then
    /// nobody is signed in.
    /// </summary>
    private string RestoreCheckingPassword(string userLogin, string userPassword)
    {
        if (string.IsNullOrEmpty(userLogin) || !_model.RestoreLastLoggedUser(userLogin))
        {
            return NeverSignedInMessage;
        }

        var storedPassword = _model.Password;
        if (!string.IsNullOrEmpty(storedPassword) && storedPassword == userPassword)
        {
            return null;
        }

        _model.ClearUserProfileData();
        return string.IsNullOrEmpty(storedPassword) ? PasswordNotSavedMessage : IncorrectLoginMessage;
    }

    /// <summary>
    /// Points the database and the network manager at the signed-in user, whose profile the model
    /// now holds. online: the server has just accepted the user; offline: the user was checked
    /// against the stored password; neither: the stored session was restored as it was.
    /// </summary>
    private void StartSession(bool online, bool offline)
    {
        _isLoggedInOffline = offline;
        _userProfileSettings.LastLoggedUserId = _model.Id;
        _userProfileSettings.LastLoggedUserName = _model.Login;
        _userProfileSettings.LastLoggedTime = DateTime.UtcNow.Ticks;

        // The first-login flag is kept per user, so it is read after the user name is stored.
        IsFirstLogin = online && _userProfileSettings.IsFirstLogin;
        if (IsFirstLogin)
        {
            _userProfileSettings.IsFirstLogin = false;
        }

        _dbConfig.SetUserId(_model.Id);
        _netManager.UserProfile = _model;
        _netManager.Session = _model.Session;
        _networkSettings.PortionSize = int.TryParse(_settings.PackageSize, out var portionSize) && portionSize > 0
            ? portionSize
            : DefaultPortionSize;

        Logger.Debug($"User {_model.Id} signed in {(online ? "online" : "from the stored profile")}");
        RaiseLoginStateChangeEvent(new StatesLoginEventArgs(States.Login.LoggedIn));
    }

    private ResourceAccess SendChangePassword(string login, string oldPassword, string newPassword)
    {
        var changePassword = CreateParams<UserChangePasswordStandard>(login, oldPassword);
        changePassword.NewPassword = newPassword;
        changePassword.NewPasswordConfirm = newPassword;

        var result = ToResult(Perform(HttpCommandChangePassword, changePassword));
        if (result.Status != ResourceAccess.Ok)
        {
            NetErrorMessage = result.ErrorMessage;
        }

        return result.Status;
    }

    private T CreateParams<T>(string login, string password) where T : UserLogin, new()
    {
        return new T
        {
            Login = login,
            Password = password,
            Device = _deviceIdentifier,
            DefaultDevice = _userProfileSettings.DefaultDeviceIdentifierSetting
                ? _userProfileSettings.DefaultDeviceIdentifier
                : null,
            Version = VersionData,
            DeviceModel = _deviceModel,
            OperatingSystem = OperatingSystem,
            VersionChangedOn = VersionChangedOn.ToString(),
            // In hours, so half-hour zones keep their fraction.
            TimezoneOffset = (float)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours,
        };
    }

    private IReply Perform(string command, object parameters)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _requestParserBuilder.Build();
        requestData.AddHttpParams(HttpParams, parameters);

        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        return task.Result;
    }

    private static ResourceOperationResult ToResult(IReply reply)
    {
        switch (reply.Status)
        {
            case NetOperation.Ok:
                return new ResourceOperationResult(reply.Id, ResourceAccess.Ok);
            case NetOperation.Timeout:
                return new ResourceOperationResult(reply.Id, ResourceAccess.ResponseTimeout, ErrorMessageOf(reply));
            default:
                return new ResourceOperationResult(reply.Id, ResourceAccess.Fail, ErrorMessageOf(reply));
        }
    }

    /// <summary>
    /// The server's text for a refusal; a reply that never reached the server has none.
    /// </summary>
    private static string ErrorMessageOf(IReply reply)
    {
        return string.IsNullOrEmpty(reply.ErrorMessage) ? NoConnectionMessage : reply.ErrorMessage;
    }

    private void RaiseLoginStateChangeEvent(StatesLoginEventArgs args)
    {
        LoginStateChangeEvent?.Invoke(this, args);
    }

    private void RaiseResourceAccessStatusChangeEvent(StatusesResourceAccessEventArgs args)
    {
        ResourceAccessStatusChangeEvent?.Invoke(this, args);
    }
}
