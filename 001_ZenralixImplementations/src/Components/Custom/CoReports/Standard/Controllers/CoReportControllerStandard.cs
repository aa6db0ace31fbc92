using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.CoReports.Controllers;
using Zenralix.Interfaces.Components.Custom.CoReports.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.CoReports.Models;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.CoReports.Standard.Controllers;

/// <summary>
/// Reports of custom objects by alias. The sync sends the hash and filter of the stored report;
/// the server answers with the report when it differs, or with no report when the stored one is
/// current.
/// </summary>
public class CoReportControllerStandard : ICoReportController
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CoReportControllerStandard>();
    private const string HttpParams = "params";
    private const string HttpCommandCoReport = "custom_objects/reports";

    private readonly ICoReportModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    public CoReportControllerStandard(ICoReportModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder,
        IServerTimeProviderReadOnly serverTimeProvider)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _serverTimeProvider = serverTimeProvider;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public void SetCoReport(CoReport data)
    {
        _model.SetCoReport(data);
    }

    public CoReport GetCoReport(string alias)
    {
        return _model.GetCoReport(alias);
    }

    /// <summary>
    /// Updated when a new report was stored, NotModified when the stored one is current.
    /// </summary>
    public ResourceOperationResult SyncCoReportSync(string alias)
    {
        Logger.Debug($"SyncCoReportSync: {HttpCommandCoReport}, alias {alias}");
        // With no stored report, the hash and filter are sent as null.
        var stored = _model.GetCoReport(alias);
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandCoReport;
        requestData.Parser = _requestParserBuilder.Build();
        requestData.AddHttpParams(HttpParams, new SyncCoReport
        {
            Alias = alias,
            Hash = stored?.Hash,
            Filter = stored?.Filter
        });
        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks the calling thread until the reply arrives. A failure inside the request surfaces
        // here as an AggregateException.
        task.Wait();
        var reply = task.Result;

        // Ok maps to NotModified at first. It becomes Updated only when the reply carries a
        // report.
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.NotModified,
            NetOperation.Offline or NetOperation.Unavailable => ResourceAccess.NotAvailable,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Error
        };
        if (status == ResourceAccess.NotModified)
        {
            var report = reply.GetParsData<CoReportStandard>();
            // A reply with no report, or with an empty alias, leaves the stored report in place
            // and the status at NotModified. Reports are keyed by alias, so one without an alias
            // could not be stored.
            if (!string.IsNullOrEmpty(report?.Alias))
            {
                // The report is stamped with the server time in ticks as the moment it was
                // received.
                _model.SetCoReport(new CoReportStandard(report, _serverTimeProvider.CurrentTime.Ticks));
                status = ResourceAccess.Updated;
            }
        }

        // Both success statuses carry an empty message. Only failures pass on the reply's error
        // text.
        var result = new ResourceOperationResult(reply.Id, status, status is ResourceAccess.Updated or ResourceAccess.NotModified ? "" : reply.ErrorMessage);
        // Both events are raised for every outcome, after any store write.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }
}
