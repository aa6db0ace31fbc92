/*
 * Fetches the latest mobile client version information for a device and OS type over the network,
 * and blocks until the reply arrives. GetLatest builds request parameters from the injected
 * factory and sets the command and a freshly built parser. It attaches the device fields and runs
 * the request through the net manager. FinishedOperationGetLatest then turns the reply status into
 * a resource result. The most recent reply status is kept in an instance field shared by all
 * calls.
 */
using Zenralix.Implementations.Components.VersionProviders.Standard.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.VersionProviders;
using Zenralix.Interfaces.Components.VersionProviders.Beans;

namespace Zenralix.Implementations.Components.VersionProviders.Standard;

/// <summary>
///     Класс для получения информации о версии
/// </summary>
public class VersionProvider : IVersionProvider
{
    /// <summary>
    /// Key under which the GetLatest body is added to the request's HTTP parameters.
    /// </summary>
    private const string HttpParams = "params";
    private const string HttpCommandGetLatest = "mobile_clients/latest";
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly INetManager _netManager;

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<VersionProvider>();
    
    /// <summary>
    /// Overwritten by every reply, so it only reflects the most recent call.
    /// </summary>
    private Interfaces.Components.Globals.Statuses.NetOperation _statusesNetOperation;
    
    public VersionProvider(IRequestParamsData requestParamsData, IParserFactory requestParserBuilder, INetManager netManager)
    {
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _netManager = netManager;
    }
    
    /// <summary>
    /// Получить информацию о новой версии
    /// </summary>
    /// <param name="deviceId">Идентификационный номер устройства</param>
    /// <param name="osType">Тип устройства</param>
    /// <returns>Результат операции с актуальной информацией о версии</returns>
    public ResourceOperationResult<VersionInfo> GetLatest(string deviceId, Interfaces.Components.VersionProviders.Beans.OperationSystem osType)
    {
        var parameters = new GetLatest()
        {
            Device = deviceId,
            DeviceType = osType.GetDescription()
        };

        var requestParams = _requestParamsData.Create();
        requestParams.HttpCommand = HttpCommandGetLatest;
        requestParams.Parser = _requestParserBuilder.Build();
        requestParams.AddHttpParams(HttpParams, parameters);
        
        var taskOperation = _netManager.PerformRequestAsync(requestParams);
        // Blocks the calling thread until the request completes; if the task faults, Wait throws
        // instead of yielding a reply.
        taskOperation.Wait();
        return FinishedOperationGetLatest(taskOperation.Result);
    }
    
    private ResourceOperationResult<VersionInfo> FinishedOperationGetLatest(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        Logger.Debug(
            "FinishedOperationGetLatest, _statusesNetOperation = " + _statusesNetOperation.GetDescription());
        // Only Finished parses data and reports Available; any other status gives OperationError
        // with a null result, and both paths keep the reply id and error message.
        if (_statusesNetOperation == Interfaces.Components.Globals.Statuses.NetOperation.Finished)
        {
            var data = reply.GetParsData<VersionInfo>();
            return new ResourceOperationResult<VersionInfo>(reply.Id, Interfaces.Components.Globals.Statuses.ResourceAccess.Available, reply.ErrorMessage, data);
        }
        return new ResourceOperationResult<VersionInfo>(reply.Id, Interfaces.Components.Globals.Statuses.ResourceAccess.OperationError, reply.ErrorMessage, result: null);
    }
}
