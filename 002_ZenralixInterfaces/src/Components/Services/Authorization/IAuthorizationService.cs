/*
 * Login and logout front end. It logs in by token or by name and password, or restores or reuses
 * the last user. It declares events to start and stop a loading overlay and to report login state.
 * It also exposes the last user's name, surname and role, and a StartPage described by IPageItem.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

namespace Zenralix.Interfaces.Components.Services.Authorization;

public interface IAuthorizationService
{
    /// <summary>
    /// Nullable hooks that callers assign, where null means no hook is set.
    /// </summary>
    Action? AfterLoginUserAction { get; set; }
    Action? AfterLogoutUserAction { get; set; }

    event EventHandler<LoadingMessageEventArgs>? StartLoadingOverlayEvent;

    event EventHandler? StopLoadingOverlayEvent;

    event EventHandler<StatesLoginEventArgs>? LoginStateEvent;

    string? LoginErrorMessage { get; }

    string LoginMessage { get; }

    string LastLoggedUserName { get; }

    string LastLoggedName { get; }

    string LastLoggedSurname { get; }

    /// <summary>
    /// Gets the last logged user role.
    /// </summary>
    string LastLoggedRole { get; }
    
    IPageItem StartPage { get; }

    /// <summary>
    /// The token overload accepts null. The other overload takes a name and a password instead.
    /// </summary>
    void Login(string? token);

    void Login(string userName, string password);

    bool LoginAsLastUser();

    bool IsUserLogged();

    bool RestoreLastUser();

    void Logout();

    void CloseSession();
}

/// <summary>
/// Read-only description of a page to open: its URL and target, the object, view, record and map
/// settings, the form mode, and an optional action message.
/// </summary>
public interface IPageItem
{
    string? Target { get; }
    string Url { get; }
    int CoId { get; }
    int ViewId { get; }
    bool ReadOnly { get; }
    CustomActionMessage? Message { get; }
    string? Conditions { get; }
    string? MapLayers { get; }
    string? MapMode { get; }
    FormModes FormMode { get; }
    int MapRecord { get; }
    int CiId { get; }
}
