using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Controllers;

/// <summary>
/// Field changes are stored on the device as NotSync audits and sent per record: the record's
/// create or update audits as one request, grouped by field. Sent audits are InSync until the
/// reply, then Synchronized; a failed send makes them NotSync again, so the periodic sync retries
/// them.
/// </summary>
public class CustomFieldAuditControllerStandard : ICustomFieldAuditController
{
    private const string HttpParams = "params";
    private const string HttpCommandAudits = "custom_instances/audits";
    private const string HttpCommandAuditsDelete = "custom_instances/audits/delete";

    private readonly ICustomFieldAuditModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly IUserProfileModelReadOnly _userProfile;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    // The record controller and the periodic sync may send the same record's audits at once.
    private readonly object _sendLock = new();

    public CustomFieldAuditControllerStandard(ICustomFieldAuditModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder,
        IUserProfileModelReadOnly userProfile, IServerTimeProviderReadOnly serverTimeProvider)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _userProfile = userProfile;
        _serverTimeProvider = serverTimeProvider;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public ResourceOperationResult CreateAuditRecords(int coId, int ciId)
    {
        return SendChanges(coId, ciId, AuditTypes.Create);
    }

    public ResourceOperationResult UpdateAuditRecords(int coId, int ciId)
    {
        return SendChanges(coId, ciId, AuditTypes.Update);
    }

    /// <summary>
    /// Asks the server to drop the record's audits up to the date of the pending delete audit, or
    /// up to now when none is pending. A delete that fails offline or by timeout is kept as a
    /// NotSync delete audit (field 0), which the periodic sync sends again.
    /// </summary>
    public ResourceOperationResult DeleteAuditRecords(int coId, int ciId)
    {
        lock (_sendLock)
        {
            var pending = GetAudits(coId, ciId, AuditTypes.Delete, AuditStatuses.NotSync);
            var date = pending.Count > 0 ? pending.Max(x => x.Date) : _serverTimeProvider.CurrentTime;
            _model.UpdateStatuses(coId, ciId, AuditTypes.Delete, AuditStatuses.NotSync, AuditStatuses.InSync);
            var reply = Perform(HttpCommandAuditsDelete,
                new DeleteAudits { CoId = coId, CiId = ciId, Date = date.ToZenralixFormatString() });
            var result = FinishedOperation(reply);
            var isSent = result.Status == ResourceAccess.Ok;
            _model.UpdateStatuses(coId, ciId, AuditTypes.Delete, AuditStatuses.InSync,
                isSent ? AuditStatuses.Synchronized : AuditStatuses.NotSync);
            if (!isSent && pending.Count == 0 && reply.Status is NetOperation.Offline or NetOperation.Timeout)
            {
                AddLocalAudit(coId, ciId, 0, date, null, null, AuditTypes.Delete);
            }

            return result;
        }
    }

    /// <summary>
    /// The audit is written by the current user and waits to be sent.
    /// </summary>
    public void AddLocalAudit(int coId, int ciId, int fieldId, DateTime date, string oldValue, string newValue,
        AuditTypes type)
    {
        _model.SetAudit(new CustomFieldAuditStandard(coId, ciId, fieldId, date, oldValue, newValue, type,
            AuditStatuses.NotSync, _userProfile.Id));
    }

    public void UpdateCiId(int coId, int oldCiId, int newCiId)
    {
        _model.UpdateCiId(coId, oldCiId, newCiId);
    }

    public IList<CustomFieldAudit> GetNotSyncAudits(int coId)
    {
        return _model.GetNotSyncAudits(coId);
    }

    public IList<CustomFieldAudit> GetAudits(int coId, int ciId, int fieldId)
    {
        return _model.GetAudits(coId, ciId, fieldId);
    }

    /// <summary>
    /// NotModified, without a request, when the record has no audit of this type to send.
    /// </summary>
    private ResourceOperationResult SendChanges(int coId, int ciId, AuditTypes type)
    {
        lock (_sendLock)
        {
            // Marked first and then read, so an audit added meanwhile is neither sent nor marked
            // as sent.
            _model.UpdateStatuses(coId, ciId, type, AuditStatuses.NotSync, AuditStatuses.InSync);
            var audits = GetAudits(coId, ciId, type, AuditStatuses.InSync);
            if (audits.Count == 0)
            {
                return new ResourceOperationResult(-1, ResourceAccess.NotModified);
            }

            var request = new CreateUpdateAudits
            {
                CoId = coId,
                CiId = ciId,
                Changes = audits.GroupBy(x => x.FieldId)
                    .Select(group => new AuditChange(group.Key, group
                        .Select(x => new AuditChangeRecord(x.OldValue, x.NewValue, x.Date.ToZenralixFormatString()))
                        .ToList()))
                    .ToList()
            };
            var result = FinishedOperation(Perform(HttpCommandAudits, request));
            _model.UpdateStatuses(coId, ciId, type, AuditStatuses.InSync,
                result.Status == ResourceAccess.Ok ? AuditStatuses.Synchronized : AuditStatuses.NotSync);
            return result;
        }
    }

    private IList<CustomFieldAudit> GetAudits(int coId, int ciId, AuditTypes type, AuditStatuses status)
    {
        return _model.GetAudits(coId, ciId).Where(x => x.AuditType == type && x.Status == status).ToList();
    }

    private IReply Perform(string command, object parameters)
    {
        Logger.Debug($"Perform {command}");
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _requestParserBuilder.Build();
        requestData.AddHttpParams(HttpParams, parameters);
        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// The reply carries only its status. Both events are raised for every outcome.
    /// </summary>
    private ResourceOperationResult FinishedOperation(IReply reply)
    {
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            NetOperation.Offline => ResourceAccess.OperationOffline,
            _ => ResourceAccess.Fail
        };
        var result = new ResourceOperationResult(reply.Id, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomFieldAuditControllerStandard>();
}
