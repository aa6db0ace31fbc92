using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Services.PositionTracking;

namespace Zenralix.Implementations.Components.Services.PositionTracking.Standard;

/// <summary>
/// Sends the device's position to the server (users/position; the point travels in the gps key
/// every request carries) and keeps the sites the server answers as near it, nearest first.
/// </summary>
public class PositionTrackingServiceStandard : IPositionTrackingService
{
    private const string HttpCommandPosition = "users/position";
    private const int DefaultTrackingIntervalSeconds = 60;
    /// <summary>
    /// Returned when no nearest site is known.
    /// </summary>
    private const int NoSiteId = -1;
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<PositionTrackingServiceStandard>();

    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;
    private readonly IPositionTrackingSettings _positionTrackingSettings;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private IList<PositionTrackingSiteInfoItem> _nearestSites = new List<PositionTrackingSiteInfoItem>();

    public PositionTrackingServiceStandard(INetManager netManager, IRequestParamsData requestParamsData,
        IParserFactory parserFactory, IPositionTrackingSettings positionTrackingSettings,
        IRemoteSettingsController remoteSettingsController)
    {
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
        _positionTrackingSettings = positionTrackingSettings;
        _remoteSettingsController = remoteSettingsController;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public void SendPosition()
    {
        // Stamped when the send starts, so a scheduler tick one interval later finds it due.
        _positionTrackingSettings.TimeOfLastPositionTracking = DateTime.UtcNow.Ticks;
        var requestParams = _requestParamsData.Create();
        requestParams.HttpCommand = HttpCommandPosition;
        requestParams.Priority = RequestPriority.Background;
        requestParams.Parser = _parserFactory.Build();
        var task = _netManager.PerformRequestAsync(requestParams);
        // Blocks the calling thread until the reply comes. An exception from the request comes out
        // wrapped in an AggregateException.
        task.Wait();
        var reply = task.Result;

        // A failed send keeps the nearest sites of the last successful one.
        var status = ResourceAccess.Fail;
        if (reply.Status == NetOperation.Ok)
        {
            // The list is swapped whole, and unreadable data becomes an empty list, so readers
            // never see null.
            _nearestSites = reply.GetParsData<List<PositionTrackingSiteInfoItem>>() ?? [];
            status = ResourceAccess.Ok;
        }
        else
        {
            Logger.Error($"SendPosition: {reply.Status} {reply.ErrorMessage}");
        }

        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
    }

    /// <summary>
    /// Sends when the tracking interval (remote settings, seconds; a minute when unset) has passed
    /// since the last send, with a second's slack for the scheduler's timer.
    /// </summary>
    public void SendPositionIfNeed()
    {
        var interval = _remoteSettingsController.GetRemoteSettings().TrackingInterval;
        // For example, an interval of 30 gives 29 seconds. An interval of 0 or below gives 59
        // seconds.
        var due = TimeSpan.FromSeconds((interval > 0 ? interval : DefaultTrackingIntervalSeconds) - 1).Ticks;
        // Both sides are UTC ticks, as SendPosition stores them.
        if (DateTime.UtcNow.Ticks - _positionTrackingSettings.TimeOfLastPositionTracking >= due)
        {
            SendPosition();
        }
    }

    public int GetFirstNearestSiteIdOrDefault()
    {
        return GetFirstNearestSiteOrDefault()?.Id ?? NoSiteId;
    }

    public IList<int> NearestSitesIds()
    {
        return NearestSites().Select(x => x.Id).ToList();
    }

    public PositionTrackingSiteInfoItem GetFirstNearestSiteOrDefault()
    {
        // Null before the first successful send, or when the server listed no site.
        return _nearestSites.FirstOrDefault();
    }

    public IList<PositionTrackingSiteInfoItem> NearestSites()
    {
        // A copy, so callers cannot change the stored list.
        return _nearestSites.ToList();
    }
}
