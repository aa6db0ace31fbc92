using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.Users.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Users.Controllers;
using Zenralix.Interfaces.Components.Users.Models;
using Zenralix.Interfaces.Components.Users.Models.Beans;

namespace Zenralix.Implementations.Components.Users.Standard.Controllers;

/// <summary>
/// The server's user list. A sync first asks for the list's hash (users/hash) and downloads the
/// list (users) only when the hash differs from the stored one or nothing is stored.
/// </summary>
public class UserControllerStandard : IUserController
{
    private const string HttpParams = "params";
    private const string HttpCommandUsers = "users";
    private const string HttpCommandUsersHash = "users/hash";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<UserControllerStandard>();

    private readonly IUserModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public UserControllerStandard(
        IUserModel model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory requestParserBuilder)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public IList<IUser> GetUsers()
    {
        return _model.GetAvailableUsers();
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public IUser GetUserBy(int id)
    {
        return _model.GetUserBy(id);
    }

    public void SyncUsers()
    {
        // Not awaited. The outcome only reaches ResourceAccessStatusChangeEvent, and the caller
        // never sees an exception.
        Task.Run(SyncUsersSync);
    }

    /// <summary>
    /// Ok also when the stored list is already current.
    /// </summary>
    public ResourceOperationResult SyncUsersSync()
    {
        var hashReply = Perform(HttpCommandUsersHash);
        if (hashReply.Status != NetOperation.Ok)
        {
            // No list request is made when the hash request fails.
            return Finished(hashReply, ToResourceAccess(hashReply.Status));
        }

        var hash = hashReply.GetParsData<UsersHash>()?.Hash;
        // An empty hash never counts as current. An empty stored list forces a download even when
        // the hashes match.
        if (!string.IsNullOrEmpty(hash) && hash == _model.Hash && _model.GetAvailableUsers().Count > 0)
        {
            Logger.Debug("SyncUsersSync: the users are current");
            return Finished(hashReply, ResourceAccess.Ok);
        }

        var usersReply = Perform(HttpCommandUsers);
        // An Ok reply that cannot be read as users gives null. It is then reported as Fail.
        var users = usersReply.Status == NetOperation.Ok ? usersReply.GetParsData<List<UserStandard>>() : null;
        if (users == null)
        {
            return Finished(usersReply, ToResourceAccess(usersReply.Status));
        }

        _model.SetUsers(users.Cast<IUser>().ToList());
        // Stored after the users, so a failed write of the list leaves the old hash and the next
        // sync downloads again.
        _model.Hash = hash;
        return Finished(usersReply, ResourceAccess.Ok);
    }

    private IReply Perform(string command)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _requestParserBuilder.Build();
        // Both commands send an empty object as params.
        requestData.AddHttpParams(HttpParams, new object());

        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread, including inside the Task.Run of SyncUsers.
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// An Ok reply whose data could not be read counts as a failure.
    /// </summary>
    private static ResourceAccess ToResourceAccess(NetOperation status)
    {
        // Timeout maps to ResponseTimeout. Every other status maps to Fail.
        return status == NetOperation.Timeout ? ResourceAccess.ResponseTimeout : ResourceAccess.Fail;
    }

    private ResourceOperationResult Finished(IReply reply, ResourceAccess status)
    {
        Logger.Debug($"SyncUsersSync: {reply.Status} {reply.ErrorMessage}");
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        // The result carries the id of the last reply, and an empty string for a null error
        // message.
        return new ResourceOperationResult(reply.Id, status, reply.ErrorMessage ?? string.Empty);
    }
}
