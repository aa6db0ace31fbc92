/*
 * User profile operations: online login by token or by credentials with optional OTP values,
 * offline login, restoring or reusing the last user, logout, password change and reset, shifts,
 * and session close. Events report resource access status and login state. Several operations
 * return ResourceOperationResult instead of void. DeviceIdentifier and DeviceModel are write-only
 * inputs.
 */
using System;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers;

/// <summary>
/// Handles all user profile-related aspects.
/// <para></para>
/// Contains the Login and LoggedUser data.
/// Responsible for interaction with the user profile storage, NetManager and application connections.
/// </summary>
public interface IUserProfileController
{
    event EventHandler<StatusesResourceAccessEventArgs>? ResourceAccessStatusChangeEvent;

    event EventHandler<StatesLoginEventArgs>? LoginStateChangeEvent;

    string? NetErrorMessage { get; }

    IUserProfileModelReadOnly? UserProfile { get; }

    string DeviceIdentifier { set; }

    string? DeviceModel { set; }

    string? VersionData { get; set; }

    bool IsFirstLogin { get; }

    string OperatingSystem { get; set; }
    long VersionChangedOn { get; set; }

    bool IsUserLogged();

    void Logout();

    ResourceOperationResult LogoutSync();

    /// <param name="token">authentication token, send when redirect from registration</param>
    void LoginToServer(string token);

    /// <summary>
    /// otpToken and otpCode default to null, so callers can omit them.
    /// </summary>
    void LoginToServer(string userName, string password, string? otpToken = null, string? otpCode = null);

    /// <summary>
    /// Returns success as a bool and passes error text back through errMsg.
    /// </summary>
    bool LoginOffline(string userLogin, string userPassword, out string errMsg);

    bool RestoreLastUser();

    void ChangePassword(string newPassword);

    ResourceOperationResult ResetPassword(string email);

    /// <summary>
    /// Takes the login and the old password explicitly, rather than relying on a logged-in profile.
    /// </summary>
    void ChangePasswordUnsignedUser(string login, string oldPassword, string newPassword);

    string GetLastLoggedUserName();

    bool IsUserLoggedInOffline();

    bool LoginAsLastUser();

    void SaveState();

    void Shift(ShiftStatus shiftStatus);

    ResourceOperationResult CloseSessionSync();

    ResourceOperationResult RestartPushNotifications();
}
