using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Parser;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Fields.Models;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Controllers;

/// <summary>
/// Fetches one object's field definitions, parsed by type with ParserCustomField, and replaces the
/// stored ones; the model then saves the object's fields hash.
/// </summary>
public class CustomFieldControllerStandard : ICustomFieldController
{
    private const string HttpParams = "params";
    private const string HttpCommandCustomFields = "custom_objects/fields";

    private readonly ICustomFieldModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;

    public CustomFieldControllerStandard(ICustomFieldModel model, INetManager netManager,
        IRequestParamsData requestParamsData)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public void SyncFieldsFor(int coId)
    {
        // The task is not observed. The outcome reaches callers only through the two events.
        Task.Run(() => SyncFieldsForSync(coId));
    }

    public ResourceOperationResult SyncFieldsForSync(int coId)
    {
        Logger.Debug($"SyncFieldsForSync: coId {coId}");
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandCustomFields;
        requestData.Parser = new ParserCustomField();
        requestData.AddHttpParams(HttpParams, new SyncField { CoId = coId });

        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        var reply = task.Result;

        // Offline and Unavailable replies map to Fail here, not NotAvailable.
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        if (status == ResourceAccess.Ok)
        {
            // A reply that parses to null becomes an empty list, which is still handed to the
            // model on Ok.
            var fields = reply.GetParsData<List<CustomFieldStandard>>() ?? [];
            _model.SetCustomFields(coId, fields.Cast<ICustomField>().ToList());
        }

        // The result carries coId instead of reply.Id, so item listeners can tell which object's
        // fields were synced.
        var result = new ResourceOperationResult(coId, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        // CacheLogic reloads its cached field lists on the Ok event.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    public IList<ICustomField> GetCustomFields(int coId)
    {
        return _model.GetCustomFields(coId);
    }

    public ICustomFieldModelReadOnly GetModel()
    {
        return _model;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomFieldControllerStandard>();
}
