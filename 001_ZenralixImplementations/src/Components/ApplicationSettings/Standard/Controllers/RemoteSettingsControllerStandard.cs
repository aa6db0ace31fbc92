using System;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Zenralix.Implementations.Components.ApplicationSettings.Standard.Controllers;

/// <summary>
/// Settings the server keeps for the user (mobile_clients/settings). They belong to the last user
/// who signed in on this host, so they are there before sign-in too.
/// </summary>
public class RemoteSettingsControllerStandard : IRemoteSettingsController
{
    private const string HttpParams = "params";
    private const string HttpCommandSettings = "mobile_clients/settings";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<RemoteSettingsControllerStandard>();

    private readonly IRemoteSettingsModel _model;
    private readonly IUserProfileSettings _userProfileSettings;
    private readonly INetManager _netManager;
    private readonly INetworkSettings _networkSettings;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public RemoteSettingsControllerStandard(
        IRemoteSettingsModel model,
        IUserProfileSettings userProfileSettings,
        INetManager netManager,
        INetworkSettings networkSettings,
        IRequestParamsData requestParamsData,
        IParserFactory requestParserBuilder)
    {
        _model = model;
        _userProfileSettings = userProfileSettings;
        _netManager = netManager;
        _networkSettings = networkSettings;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// Never null; the defaults until the server's settings have been fetched.
    /// </summary>
    public IRemoteSettingsReadOnly GetRemoteSettings()
    {
        // Keyed by the last user who signed in, not by the current session.
        return _model.GetRemoteSettings(_userProfileSettings.LastLoggedUserId);
    }

    public void SyncRemoteSettings()
    {
        // The task is not kept. Callers get the outcome only from ResourceAccessStatusChangeEvent.
        Task.Run(SyncRemoteSettingsSync);
    }

    /// <summary>
    /// Fetches and stores the settings; header_package_info goes to the network manager at once.
    /// </summary>
    public ResourceOperationResult SyncRemoteSettingsSync()
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandSettings;
        requestData.Parser = _requestParserBuilder.Build();
        // The command takes an empty object as its params.
        requestData.AddHttpParams(HttpParams, new object());

        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread until the reply arrives.
        task.Wait();
        var reply = task.Result;

        // An OK reply that cannot be parsed also ends as Fail, like any other status except a
        // timeout.
        var status = ResourceAccess.Fail;
        if (reply.Status == NetOperation.Ok && reply.GetParsData<RemoteSettingsStandard>() is { } remoteSettings)
        {
            // The settings are stored before header_package_info is applied. Requests made after
            // this return carry the new header.
            _model.SetRemoteSettings(_userProfileSettings.LastLoggedUserId, remoteSettings);
            _networkSettings.HeaderPackageInfo = remoteSettings.HeaderPackageInfo;
            status = ResourceAccess.Ok;
        }
        else if (reply.Status == NetOperation.Timeout)
        {
            status = ResourceAccess.ResponseTimeout;
        }

        Logger.Debug($"SyncRemoteSettingsSync: {reply.Status} {reply.ErrorMessage}");
        // Raised on the thread that ran the sync. When started through SyncRemoteSettings, that is
        // a pool thread.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        // The result always holds a string, even when the reply has no error message.
        return new ResourceOperationResult(reply.Id, status, reply.ErrorMessage ?? string.Empty);
    }
}
