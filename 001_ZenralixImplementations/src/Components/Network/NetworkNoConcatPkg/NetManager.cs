/*
 * Builds HTTP requests through one shared connection builder, adds the session, time, request id
 * and GPS parameters to each, and reacts to how each reply ends. A Perform method passes caller
 * data to CreateNetConnection, which checks the injected parts. ConstructRequestParams then adds
 * the base parameters, and a CreateNetConnectionByRequestParams method fills the builder and
 * builds the connection. Each reply gets a clock-based id, and the session in force is stored
 * under that id. OnFinished then drains the offline queue on success or raises
 * NetOperationFinishedEvent for Unauthorized and SystemHasExpired. The static Locker guards the
 * builder and the queue for every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Connection;
using Zenralix.Interfaces.Components.Network.EventsArgs;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg
{
    public class NetManager : INetManager, INetworkSettings
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NetManager>();
        /// <summary>
        /// Static, so every NetManager shares one lock. The builder's properties are set one at a
        /// time before Build, so two threads building at once could mix addresses, bodies or
        /// headers; holding this lock while building keeps each set of properties together.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Reply ids and request ids are DateTime.Now.Ticks modulo this value, so they range from 0
        /// to 999,999,999 and fit in an int. For example, ticks ending in ...123,456,789 give
        /// 123456789.
        /// </summary>
        private const int Factor = 1000000000;
        private const string HttpParamSession = "session";
        private const string HttpParamTime = "time";
        private const string HttpParamRequestId = "request_id";
        private const string HttpParamGps = "gps";
        private const string MsgRequestParamsAreNotInjected = "RequestParams are not injected";
        private const string MsgNetConnectionBuilderAreNotInjected = "NetConnectionBuilder are not injected";
        /// <summary>
        /// The trailing space separates the time from the UTC offset that
        /// ConvertDateTimeNowToString appends after it.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss ";
        private readonly INetConnectionBuilder _netConnectionBuilder;
        private string Host => _settings == null
                                   ? "http://server.example:11500"
                                   : _settings.Host + ":" + _settings.Port + _settings.AdditionalPath;

        /// <summary>
        /// Holds connections made for Shared requests until their reply finishes with NoError. Only
        /// the first entry is ever resent, so the queue drains one request at a time in insertion
        /// order. It is a plain List and is touched only under Locker.
        /// </summary>
        private readonly IList<INetConnection> _connectionOfflineQueue = new List<INetConnection>();

        private IUserProfileModelReadOnly _userProfile;
        private string _session;
        private readonly ISettings _settings;
        private readonly IRequestParamsBuilder _requestParamsBuilder;
        private readonly ILocationProvider _locationProvider;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;

        /// <summary>
        /// Reply id to the session that was current when the request was made. OnFinished reads it
        /// on Unauthorized so subscribers learn which session was refused. If two replies get the
        /// same id, TryAdd keeps the session stored first.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> _requestsSessions;

        public NetManager(
            INetConnectionBuilder builder,
            ISettings settings,
            IRequestParamsBuilder requestParamsBuilder,
            ILocationProvider locationProvider,
            IInternetConnectionChecker internetConnectionChecker,
            IServerTimeProviderReadOnly serverTimeProvider)
        {
            _netConnectionBuilder = builder;
            _settings = settings;
            _requestParamsBuilder = requestParamsBuilder;
            _locationProvider = locationProvider;
            _requestsSessions = new ConcurrentDictionary<int, string>();
            _internetConnectionChecker = internetConnectionChecker;
            // Ties queue resending to the connection checker: any change to a status other than
            // OFFLINE calls TryResentQueue.
            _internetConnectionChecker.ChangeInternetStatus += OnChangeInternetStatus;
            this._serverTimeProvider = serverTimeProvider;
        }

        public event EventHandler<NetManagerOperationEventArgs> NetOperationFinishedEvent;

        public IUserProfileModelReadOnly UserProfile
        {
            get => _userProfile;
            set => _userProfile = value;
        }

        public string Session
        {
            get
            {
                // The field wins when set. Otherwise the profile's session is returned without
                // being stored. If both are empty, the field's own null or empty value comes back,
                // and AddBaseParams then omits the session parameter.
                if (string.IsNullOrEmpty(_session))
                {
                    if (!string.IsNullOrEmpty(_userProfile?.Session))
                    {
                        Logger.Debug($"Session is empty, UserSession = {_userProfile.Session}");
                        return _userProfile.Session;
                    }

                    Logger.Debug("All Sessions is empty");
                }

                return _session;
            }

            set => _session = value;
        }

        public string VersionData { get; set; }

        /// <summary>
        /// Asks the checker on every read; no status is cached here.
        /// </summary>
        public bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.OFFLINE;

        /// <summary>
        /// The builder is shared, so these statuses apply to every connection built afterwards.
        /// </summary>
        public void SetNetworkStatuses(
            Dictionary<int, string> statuses
        ) => _netConnectionBuilder.NetworkStatuses = statuses;

        public bool StopActiveConnections()
        {

            try
            {
                // Host falls back to a fixed default when settings are null, so this check only
                // catches settings whose parts join to an empty string.
                string hostAddress = Host;

                if (string.IsNullOrEmpty(hostAddress))
                {
                    Logger.Error("Cannot stop connections: Host address is empty");
                    return false;
                }

                if (!hostAddress.StartsWith("http://") && !hostAddress.StartsWith("https://"))
                {
                    hostAddress = "https://" + hostAddress;
                }

                ServicePoint servicePoint = ServicePointManager.FindServicePoint(new Uri(hostAddress));

                // Looks up the non-public method ReleaseAllConnectionGroups by reflection.
                // GetMethod returns null when the runtime's ServicePoint has no such method.
                MethodInfo releaseConnectionGroup = servicePoint.GetType().GetMethod(
                    "ReleaseAllConnectionGroups",
                    BindingFlags.NonPublic | BindingFlags.Instance
                );

                releaseConnectionGroup?.Invoke(servicePoint, null);

                // When the reflected call was made, the method reports success right away and the
                // fallback below never runs.
                if (releaseConnectionGroup is not null)
                {
                    return true;
                }

                // Fallback path: closes the named connection group on the service point and sets
                // its idle time to zero. The global idle time is then set to zero as well.
                ServicePoint sp = ServicePointManager.FindServicePoint(new Uri(hostAddress));
                if (sp != null)
                {
                    Logger.Debug($"Closing connections for service point: {sp.Address}");
                    sp.CloseConnectionGroup("Streamline-Connection-Group");
                    sp.MaxIdleTime = 0;
                }

                // Принудительно закрыть все неактивные соединения
                ServicePointManager.MaxServicePointIdleTime = 0;
                // Runs a full collection and blocks until pending finalizers finish, so the
                // calling thread waits before success is reported.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                Logger.Debug("Active connections stopped successfully");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the URI, reflection or service point calls ends up here, and
                // the method reports false instead of throwing.
                Logger.Error($"Failed to stop active connections: {ex.Message} {ex.StackTrace}", ex);
                return false;
            }
        }

        public IReply PerformRequest(IRequestParamsData requestParamsData, PackagesImportance packagesImportance = PackagesImportance.Private)
        {
            Logger.Trace($"PerformRequest: paramsData {requestParamsData}, " +
                      $"packagesImportance {packagesImportance}");
            // The lock is held across GetReply as well as the build. Whatever time GetReply takes
            // is spent holding Locker, which delays other Perform calls, OnFinished on success and
            // the online handler.
            Monitor.Enter(Locker);

            try
            {
                var netConnection = this.CreateNetConnection(requestParamsData);
                var reply = netConnection.GetReply();
                // Uses the same ticks-modulo formula as GenerateRequestId but reads the clock
                // separately, so this id need not equal the request_id parameter.
                reply.Id = (int)(DateTime.Now.Ticks % Factor);
                _requestsSessions.TryAdd(reply.Id, Session);
                // OnFinished detaches itself when it runs, so each reply is handled once per
                // subscription.
                reply.FinishedEvent += OnFinished;
                // Only Shared requests are kept for resending. The default Private importance
                // never enters the queue.
                if (packagesImportance == PackagesImportance.Shared)
                {
                    _connectionOfflineQueue.Add(netConnection);
                }
                return reply;
            }
            finally
            {
                Monitor.Exit(Locker);
            }
        }

        /// <summary>
        /// Takes Locker only while the shared builder makes the connection, not while the request
        /// runs. It never joins the offline queue.
        /// </summary>
        public Task<IReply> PerformRequestAsync(IRequestParamsData requestParamsData)
        {
            if (requestParamsData is not null)
            {
                Logger.Trace($"PerformRequestAsync: paramsData {requestParamsData}");
            }
            INetConnection netConnection;
            lock (Locker)
            {
                netConnection = this.CreateNetConnection(requestParamsData);
            }
            // Reply is read before GetReplyAsync is called, so the id, the stored session and the
            // OnFinished handler are in place before the request runs.
            var reply = netConnection.Reply;
            reply.Id = (int)(DateTime.Now.Ticks % Factor);
            _requestsSessions.TryAdd(reply.Id, Session);
            reply.FinishedEvent += this.OnFinished;
            return netConnection.GetReplyAsync();
        }

        /// <summary>
        /// Same flow as PerformRequest but always Private. A null byte array falls back to the
        /// regular JSON connection in CreateNetConnection.
        /// </summary>
        public IReply PerformRequestWithBinary(IRequestParamsData requestParamsData, byte[] binaryData)
        {
            Monitor.Enter(Locker);

            try
            {
                var reply = this.CreateNetConnection(requestParamsData, binaryData).GetReply();
                reply.Id = (int)(DateTime.Now.Ticks % Factor);
                _requestsSessions.TryAdd(reply.Id, Session);
                reply.FinishedEvent += this.OnFinished;
                return reply;
            }
            finally
            {
                Monitor.Exit(Locker);
            }
        }

        /// <summary>
        /// Like PerformRequestWithBinary with bytes; the returned task finishes with the reply.
        /// </summary>
        public Task<IReply> PerformRequestAsyncWithBinary(IRequestParamsData requestParamsData, byte[] binaryData)
        {
            INetConnection netConnection;
            lock (Locker)
            {
                netConnection = this.CreateNetConnection(requestParamsData, binaryData);
            }

            var reply = netConnection.Reply;
            reply.Id = (int)(DateTime.Now.Ticks % Factor);
            _requestsSessions.TryAdd(reply.Id, Session);
            reply.FinishedEvent += this.OnFinished;
            return netConnection.GetReplyAsync();
        }

        /// <summary>
        /// A null stream falls back to the regular JSON connection, like the byte-array overload.
        /// </summary>
        public IReply PerformRequestWithBinary(IRequestParamsData requestParamsData, FileStream fileDataStream)
        {
            Monitor.Enter(Locker);

            try
            {
                var reply = this.CreateNetConnection(requestParamsData, fileDataStream).GetReply();
                reply.Id = (int)(DateTime.Now.Ticks % Factor);
                _requestsSessions.TryAdd(reply.Id, Session);
                reply.FinishedEvent += this.OnFinished;
                return reply;
            }
            finally
            {
                Monitor.Exit(Locker);
            }
        }
        
        /// <summary>
        /// These values are static, so setting them on one instance changes them for every
        /// NetManager. They are copied onto the builder for each connection. Until a portion size
        /// is set, the PackageSize of the settings is used.
        /// </summary>
        private static int _portionSize;
        public int PortionSize
        {
            get
            {
                // When no positive portion size is set and PackageSize does not parse as an int,
                // the stored value comes back as is. That is 0 when nothing was set, or the
                // negative number that was set. For example, PackageSize "4096" with nothing set
                // gives 4096, and a set value of 512 gives 512.
                if (_portionSize <= 0 && int.TryParse(_settings?.PackageSize, out var packageSize))
                {
                    return packageSize;
                }

                return _portionSize;
            }
            set
            {
                _portionSize = value;
            }
        }
        private static bool _headerPackageInfo;
        public bool HeaderPackageInfo 
        {
            get
            {
                return _headerPackageInfo;
            }
            set
            {
                _headerPackageInfo = value;
            }
        }

        #region HelperFunctions

        /// <summary>
        /// The checks run in order: missing builder, missing request-params builder, then null
        /// request data. Each throws ArgumentException, and the last two share the same message.
        /// </summary>
        private INetConnection CreateNetConnection(IRequestParamsData requestParamsData, byte[] binaryData = null)
        {
            if (_netConnectionBuilder == null)
            {
                throw new ArgumentException(MsgNetConnectionBuilderAreNotInjected);
            }

            if (_requestParamsBuilder == null)
            {
                throw new ArgumentException(MsgRequestParamsAreNotInjected);
            }

            if (requestParamsData == null)
            {
                throw new ArgumentException(MsgRequestParamsAreNotInjected);
            }

            var requestParams = this.ConstructRequestParams(requestParamsData);

            if (binaryData == null)
            {
                return this.CreateNetConnectionByRequestParams(requestParams);
            }

            return this.CreateNetConnectionByRequestParamsWithBinary(requestParams, binaryData);
        }

        private INetConnection CreateNetConnection(IRequestParamsData requestParamsData, FileStream fileDataStream)
        {
            if (_netConnectionBuilder == null)
            {
                throw new ArgumentException(MsgNetConnectionBuilderAreNotInjected);
            }

            if (_requestParamsBuilder == null)
            {
                throw new ArgumentException(MsgRequestParamsAreNotInjected);
            }

            if (requestParamsData == null)
            {
                throw new ArgumentException(MsgRequestParamsAreNotInjected);
            }

            // Params are built before the stream check, so a new time and request id are made even
            // when the request falls back to the regular connection.
            var requestParams = this.ConstructRequestParams(requestParamsData);

            if (fileDataStream == null)
            {
                return this.CreateNetConnectionByRequestParams(requestParams);
            }

            return this.CreateNetConnectionByRequestParamsWithBinary(requestParams, fileDataStream);
        }

        /// <summary>
        /// Every request is a POST with an empty TransmitData body, and the caller's items become
        /// HTTP parameters. A null Data collection makes the foreach throw. The base parameters are
        /// added after the caller's items.
        /// </summary>
        private IRequestParams ConstructRequestParams(IRequestParamsData requestParamsData)
        {
            var builder = _requestParamsBuilder.Create();
            builder.Method = "POST";
            builder.TransmitData = new byte[0];
            builder.HttpCommand = requestParamsData.HttpCommand;
            builder.Parser = requestParamsData.Parser;
            builder.Priority = requestParamsData.Priority;

            foreach (var item in requestParamsData.Data)
            {
                builder.AddHttpParams(item.Name, item.Data);
            }

            this.AddBaseParams(builder);
            return builder.Build();
        }

        private void AddBaseParams(IRequestParamsBuilder builder)
        {
            // The Session getter is read twice and may fall back to the profile's session each
            // time.
            if (!string.IsNullOrEmpty(this.Session))
            {
                builder.AddHttpParams(HttpParamSession, this.Session);
            }

            builder.AddHttpParams(HttpParamTime, ConvertDateTimeNowToString());
            // One id serves as both the request_id parameter and builder.RequestId. The binary
            // paths send RequestId as the Streamline-Request-Id header, so the header matches the
            // parameter.
            var requestId = GenerateRequestId();
            builder.AddHttpParams(HttpParamRequestId, requestId);
            builder.RequestId = requestId;
            // The location is fetched again for every request and passed to AddHttpParams as
            // returned.
            var locationPoint = _locationProvider.GetActualLocationPoint();
            builder.AddHttpParams(HttpParamGps, locationPoint);
        }

        private string ConvertDateTimeNowToStringISO8601()
        {
            var iso8601Str = this._serverTimeProvider.CurrentTime.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
            var indexForRemove = iso8601Str.LastIndexOf(':');
            if (indexForRemove != -1)
            {
                iso8601Str = iso8601Str.Remove(indexForRemove, 1);
            }
            return iso8601Str;
        }
        private string ConvertDateTimeNowToString()
        {
            // Formats the server time in UTC with the en-GB culture and appends the "zzz" offset
            // with its colon removed, so an offset of "+03:00" becomes "+0300". CurrentTime is
            // read twice, once for each part.
            return this._serverTimeProvider.CurrentTime.ToUniversalTime()
                .ToString(DateTimeFormat, CultureInfo.GetCultureInfo("en-GB"))
                + this._serverTimeProvider.CurrentTime.ToUniversalTime().ToString("zzz", CultureInfo.GetCultureInfo("en-GB")).Replace(":", string.Empty);
        }

        private string GenerateRequestId()
        {
            // Returns a decimal string from 0 to 999999999. Calls within the same value of ticks
            // modulo the factor produce equal ids.
            return (DateTime.Now.Ticks % Factor).ToString();
        }

        private INetConnection CreateNetConnectionByRequestParams(IRequestParams requestParams)
        {
            // Sets a JSON content type, Priority and the connection type REGULAR. It assigns no
            // Headers, BodyBinary or BodyBinaryStream; whether values from an earlier binary build
            // reach this connection depends on the builder.
            _netConnectionBuilder.Method = requestParams.Method;
            _netConnectionBuilder.ContentType = $"application/json; charset=utf-8";
            _netConnectionBuilder.Body = requestParams.TransmitData;
            _netConnectionBuilder.Address = this.Host + requestParams.HttpCommandWithParams;
            _netConnectionBuilder.RequestParser = requestParams.Parser;
            _netConnectionBuilder.Priority = requestParams.Priority;
            _netConnectionBuilder.VersionData = this.VersionData;
            _netConnectionBuilder.ConnectionType = NetConnectionType.REGULAR;
            _netConnectionBuilder.PortionSize = this.PortionSize;
            _netConnectionBuilder.HeaderPackageInfo = this.HeaderPackageInfo;
            return _netConnectionBuilder.Build();
        }

        private INetConnection CreateNetConnectionByRequestParamsWithBinary(IRequestParams requestParams, byte[] binaryData)
        {
            // Sends the octet-stream content type with BodyBinary alongside the empty TransmitData
            // body. Priority is not assigned on this path.
            _netConnectionBuilder.Method = requestParams.Method;
            _netConnectionBuilder.ContentType = $"application/octet-stream";
            _netConnectionBuilder.Body = requestParams.TransmitData;
            _netConnectionBuilder.BodyBinary = binaryData;
            _netConnectionBuilder.Address = this.Host + requestParams.HttpCommandWithParams;
            _netConnectionBuilder.RequestParser = requestParams.Parser;
            _netConnectionBuilder.VersionData = this.VersionData;
            _netConnectionBuilder.ConnectionType = NetConnectionType.BINARY;
            // Streamline-Request-Id carries the same id as the request_id parameter, and gzip is
            // offered as the response encoding.
            var requestHeaders = new WebHeaderCollection()
                                    {
                                        { "Streamline-Request-Id", requestParams.RequestId },
                                        { "Accept-Encoding", "gzip" }
                                    };
            _netConnectionBuilder.Headers = requestHeaders;
            _netConnectionBuilder.PortionSize = this.PortionSize;
            _netConnectionBuilder.HeaderPackageInfo = this.HeaderPackageInfo;
            return _netConnectionBuilder.Build();
        }

        private INetConnection CreateNetConnectionByRequestParamsWithBinary(IRequestParams requestParams, FileStream fileDataStream)
        {
            // Matches the byte-array variant except that the payload goes to BodyBinaryStream.
            _netConnectionBuilder.Method = requestParams.Method;
            _netConnectionBuilder.ContentType = $"application/octet-stream";
            _netConnectionBuilder.Body = requestParams.TransmitData;
            _netConnectionBuilder.BodyBinaryStream = fileDataStream;
            _netConnectionBuilder.Address = this.Host + requestParams.HttpCommandWithParams;
            _netConnectionBuilder.RequestParser = requestParams.Parser;
            _netConnectionBuilder.VersionData = this.VersionData;
            _netConnectionBuilder.ConnectionType = NetConnectionType.BINARY;
            var requestHeaders = new WebHeaderCollection()
            {
                { "Streamline-Request-Id", requestParams.RequestId },
                { "Accept-Encoding", "gzip" }
            };
            _netConnectionBuilder.Headers = requestHeaders;
            _netConnectionBuilder.PortionSize = this.PortionSize;
            _netConnectionBuilder.HeaderPackageInfo = this.HeaderPackageInfo;
            return _netConnectionBuilder.Build();
        }

        /// <summary>
        /// Called with Locker held from OnFinished and OnChangeInternetStatus. It touches only the
        /// head of the queue and does nothing when the queue is empty or the head's reply is
        /// already REPEATED.
        /// </summary>
        private void TryResentQueue()
        {
            if (_connectionOfflineQueue.Count == 0)
            {
                return;
            }

            var connection = _connectionOfflineQueue[0];

            if (connection.Reply.State == States.Reply.REPEATED)
            {
                return;
            }

            // A null Session is sent to UpdateSession as an empty string, so the queued connection
            // always gets a non-null value.
            var updateSession = string.Empty;

            if (this.Session != null)
            {
                updateSession = this.Session;
            }

            connection.UpdateSession(updateSession);

            // A new request id is given only when the last attempt was refused as Unauthorized.
            // Other failures are resent with their earlier id.
            if (connection.Reply.Status == Statuses.NetOperation.Unauthorized)
            {
                connection.UpdateRequestId(GenerateRequestId());
            }

            // Sends again and re-attaches OnFinished. When that reply ends in NoError, OnFinished
            // removes it and calls back into this method for the next entry.
            connection.GetReply().FinishedEvent += OnFinished;

        }

        #endregion HelperFunctions

        #region Processing

        private void OnFinished(object sender, StatusesNetOperationEventArgs arg)
        {
            var reply = (IReply)sender;
            // Detaching first means a connection resent by TryResentQueue gets exactly one fresh
            // handler.
            reply.FinishedEvent -= OnFinished;

            switch (arg.Value)
            {
                // Removes the queued connection whose reply id matches, if any, then resends the
                // next head. A NoError reply that was never queued still triggers a resend.
                case Statuses.NetOperation.NoError:
                    lock (Locker)
                    {
                        var connection = _connectionOfflineQueue.FirstOrDefault(x => x.Reply.Id == reply.Id);
                        if (connection != null)
                        {
                            _connectionOfflineQueue.Remove(connection);
                        }
                        TryResentQueue();
                        break;
                    }
                // Looks up the session stored for this reply id. When none is found, an empty
                // string is passed to subscribers.
                case Statuses.NetOperation.Unauthorized:
                    this._requestsSessions.TryGetValue(((IReply)sender)?.Id ?? -1, out var requestSession);
                    Logger.Debug($"Get Unauthorized netOperation status -> raise need update session: {arg.Value}");
                    this.RaiseNetOperationFinishedEvent(new NetManagerOperationEventArgs(arg.Value, requestSession ?? string.Empty, null));
                    break;
                // Passes the reply's error message on with an empty session.
                case Statuses.NetOperation.SystemHasExpired:
                    Logger.Debug("Get SystemHasExpired netOperation status");
                    this.RaiseNetOperationFinishedEvent(new NetManagerOperationEventArgs(arg.Value, string.Empty, reply.ErrorMessage));
                    // Statuses other than these three are ignored here, so a failed Shared
                    // connection stays queued until a later success or an online event resends it.
                    break;
            }
        }

        #endregion Processing

        #region Events OnChange

        /// <summary>
        /// Every status other than OFFLINE counts as online and triggers a resend of the queue head
        /// under Locker.
        /// </summary>
        private void OnChangeInternetStatus(object sender, NetworkConnectionStatusesArgs arg)
        {
            Logger.Debug($"Changed internet status: {((arg.Value != NetworkConnectionStatuses.OFFLINE) ? "ON-LINE" : "OFF-LINE")} for {arg.Value.GetDescription()}");

            if (arg.Value != NetworkConnectionStatuses.OFFLINE)
            {
                lock (Locker)
                {
                    this.TryResentQueue();
                }
            }
        }

        #endregion Events OnChange

        #region Raise events

        /// <summary>
        /// Subscribers run synchronously on the thread that called OnFinished. A subclass can
        /// override this to change or block delivery.
        /// </summary>
        protected virtual void RaiseNetOperationFinishedEvent(NetManagerOperationEventArgs args)
        {
            NetOperationFinishedEvent?.Invoke(this, args);
        }

        #endregion  Raise events
    }
}
