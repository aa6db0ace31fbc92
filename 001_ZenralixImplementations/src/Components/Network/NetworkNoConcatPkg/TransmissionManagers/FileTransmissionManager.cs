using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.TransmissionManagers
{
    /// <summary>
    /// Uploads files of the app storage with files/create, SimultaneouslySendCount at a time; a file
    /// that failed on the way (offline, no answer, HTTP or session error) is sent again at the next
    /// check, every UpdateTime ms. Downloads are plain GETs saved to the app storage.
    /// </summary>
    public class FileTransmissionManager : IFileTransmissionManager
    {
        private const string HttpCommandFileCreate = "files/create";
        private const string HttpParams = "params";
        private const string StateFileName = "file_transmissions.json";
        private const int DefaultUpdateTime = 30000;
        private const int BufferSize = 81920;

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<FileTransmissionManager>();
        /// <summary>
        /// A single shared HttpClient serves all downloads and size checks, so connections are
        /// pooled and not opened per request.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly INetManager _netManager;
        private readonly IRequestParamsData _requestParamsData;
        private readonly IParserFactory _parserFactory;
        private readonly IStorageManager _storageManager;
        private readonly Timer _timer;
        private readonly object _locker = new object();
        private readonly List<FileTransmission> _fileTransmissions = new List<FileTransmission>();
        private int _lastId;

        public FileTransmissionManager(INetManager netManager, IRequestParamsData requestParamsData, IParserFactory parserFactory, IStorageManager storageManager)
        {
            _netManager = netManager;
            _requestParamsData = requestParamsData;
            _parserFactory = parserFactory;
            _storageManager = storageManager;
            // System.Timers raises Elapsed on pool threads and, with AutoReset, every Interval
            // until stopped. Ticks can therefore overlap with other calls, and _locker guards the
            // list.
            _timer = new Timer(DefaultUpdateTime) { AutoReset = true };
            // Only the periodic check picks up NetError entries again.
            _timer.Elapsed += (sender, args) => SendNext(true);
        }

        public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

        public int UpdateTime
        {
            get => (int)_timer.Interval;
            // System.Timers.Timer rejects an interval of zero or less. The default of 30000 ms is
            // 30 s.
            set => _timer.Interval = value;
        }

        /// <summary>
        /// A value of zero or less lets nothing new start, because the free slot count is clamped
        /// to 0.
        /// </summary>
        public int SimultaneouslySendCount { get; set; } = 1;

        public IList<IFileTransmission> FileTransmissions
        {
            get
            {
                lock (_locker)
                {
                    // The list is a copy taken under the lock, but the entries are the live
                    // objects whose status keeps changing.
                    return _fileTransmissions.Cast<IFileTransmission>().ToList();
                }
            }
        }

        #region Upload

        /// <summary>
        /// The file name is relative to the app storage; the server gets only its last part.
        /// </summary>
        public int SendFile(string fileName, string info = "", string type = null, int parentId = 0)
        {
            try
            {
                // Return codes: 0 means the file is missing, -2 means it is empty or an exception
                // occurred, -1 means the same file is already pending, and 1 means it was queued.
                if (!_storageManager.IsFileExist(fileName))
                {
                    return 0;
                }

                var size = _storageManager.GetFileSize(fileName);
                if (size <= 0)
                {
                    Logger.Error($"SendFile: file {fileName} is empty");
                    return -2;
                }

                lock (_locker)
                {
                    // Two entries are the same file when name, type and parent id all match. Ok or
                    // Fail entries do not block a new send.
                    if (_fileTransmissions.Any(x => IsSameFile(x, fileName, type, parentId) && IsPending(x)))
                    {
                        return -1;
                    }

                    // A file sent again after it finished replaces its old entry.
                    _fileTransmissions.RemoveAll(x => IsSameFile(x, fileName, type, parentId));
                    // Ids count up from 1 and are never reused by this instance, not even after
                    // Clear.
                    _fileTransmissions.Add(new FileTransmission
                    {
                        Id = ++_lastId,
                        FileName = fileName,
                        Info = info,
                        Type = type,
                        ParentId = parentId,
                        Size = size
                    });
                }

                // The timer is started before sending so that a later NetError gets retried.
                // SendNext stops it again once nothing is pending.
                _timer.Start();
                SendNext(false);
                return 1;
            }
            catch (Exception e)
            {
                Logger.Error($"SendFile {fileName}: {e.Message} {e.StackTrace}", e);
                return -2;
            }
        }

        public void Clear()
        {
            // Uploads already on the way are not cancelled. When they finish, they still raise
            // their events.
            _timer.Stop();
            lock (_locker)
            {
                _fileTransmissions.Clear();
            }
        }

        /// <summary>
        /// Keeps the files that are not sent yet in the app storage.
        /// </summary>
        public void SaveState()
        {
            List<FileTransmission> pending;
            lock (_locker)
            {
                // Sending entries are saved as well and come back as Waiting. Ok and Fail entries
                // are dropped.
                pending = _fileTransmissions.Where(IsPending).ToList();
            }

            _storageManager.WriteFile(StateFileName, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pending)));
        }

        /// <summary>
        /// Puts the saved files back in the queue, all waiting: they are sent from the next check on.
        /// </summary>
        public void RestoreState()
        {
            if (!_storageManager.IsFileExist(StateFileName))
            {
                return;
            }

            // A file holding "null" gives an empty list. Malformed JSON throws to the caller.
            var saved = JsonConvert.DeserializeObject<List<FileTransmission>>(
                Encoding.UTF8.GetString(_storageManager.ReadFile(StateFileName))) ?? new List<FileTransmission>();

            lock (_locker)
            {
                // A saved file that is already queued with the same name, type and parent id is
                // skipped, whatever status it has.
                foreach (var transmission in saved.Where(x => !_fileTransmissions.Any(y => IsSameFile(y, x.FileName, x.Type, x.ParentId))))
                {
                    transmission.Id = ++_lastId;
                    transmission.Status = TransmissionStatuses.Waiting;
                    _fileTransmissions.Add(transmission);
                }
            }

            // Restored files wait for the first tick, UpdateTime ms later. If nothing is pending,
            // that tick stops the timer.
            _timer.Start();
        }

        private static bool IsSameFile(FileTransmission transmission, string fileName, string type, int parentId)
        {
            return transmission.FileName == fileName && transmission.Type == type && transmission.ParentId == parentId;
        }

        private static bool IsPending(FileTransmission transmission)
        {
            // NetError counts as pending, so it blocks a duplicate SendFile and keeps the timer
            // running.
            return transmission.Status is TransmissionStatuses.Waiting or TransmissionStatuses.Sending or TransmissionStatuses.NetError;
        }

        /// <summary>
        /// Starts waiting files while fewer than SimultaneouslySendCount are on the way; files that
        /// failed on the way are taken only by the periodic check.
        /// </summary>
        private void SendNext(bool withFailed)
        {
            List<FileTransmission> toSend;
            lock (_locker)
            {
                // Example: with a limit of 3 and 1 upload Sending, 2 files may start. A limit
                // below the number Sending goes negative and is clamped to 0.
                var free = SimultaneouslySendCount - _fileTransmissions.Count(x => x.Status == TransmissionStatuses.Sending);
                toSend = _fileTransmissions
                    .Where(x => x.Status == TransmissionStatuses.Waiting || (withFailed && x.Status == TransmissionStatuses.NetError))
                    .Take(Math.Max(free, 0))
                    .ToList();
                // Marking entries as Sending inside the lock keeps an overlapping timer tick from
                // taking the same entry.
                toSend.ForEach(x => x.Status = TransmissionStatuses.Sending);

                // The check runs after marking, so uploads on the way count as pending and keep
                // the timer alive.
                if (!_fileTransmissions.Any(IsPending))
                {
                    _timer.Stop();
                }
            }

            // Send runs outside the lock, so request setup and an immediate Finish do not hold it.
            toSend.ForEach(Send);
        }

        private void Send(FileTransmission transmission)
        {
            FileStream stream = null;
            try
            {
                var requestData = _requestParamsData.Create();
                requestData.HttpCommand = HttpCommandFileCreate;
                requestData.Parser = _parserFactory.Build();
                // The server receives only the last path segment of the file name.
                requestData.AddHttpParams(HttpParams, new FileCreate
                {
                    FileName = Path.GetFileName(transmission.FileName),
                    Type = transmission.Type,
                    ParentId = transmission.ParentId
                });

                stream = _storageManager.ReadFileStream(transmission.FileName);
                var reply = _netManager.PerformRequestWithBinary(requestData, stream);
                var fileStream = stream;
                reply.UpdateUploadEvent += (sender, args) => transmission.Progress = args.Value;
                // The file stream stays open until FinishedEvent fires, and OnFinished disposes
                // it.
                reply.FinishedEvent += (sender, args) => OnFinished(transmission, fileStream, (IReply)sender);
            }
            catch (Exception e)
            {
                Logger.Error($"Send {transmission.FileName}: {e.Message} {e.StackTrace}", e);
                // A failure before the request is made is marked Fail and is not retried.
                stream?.Dispose();
                Finish(transmission, TransmissionStatuses.Fail, e.Message);
            }
        }

        private void OnFinished(FileTransmission transmission, FileStream stream, IReply reply)
        {
            stream.Dispose();
            Logger.Debug($"Upload {transmission.FileName} finished with {reply.Status} {reply.ErrorMessage}");

            // Error, Expired and NeedAdditionalForce become Fail and are never retried. Any other
            // non-success status becomes NetError, which the periodic check sends again.
            var status = reply.Status switch
            {
                NetOperation.Success => TransmissionStatuses.Ok,
                NetOperation.Error or NetOperation.Expired or NetOperation.NeedAdditionalForce => TransmissionStatuses.Fail,
                _ => TransmissionStatuses.NetError
            };

            Finish(transmission, status, reply.ErrorMessage);
        }

        private void Finish(FileTransmission transmission, TransmissionStatuses status, string errorMessage)
        {
            transmission.Status = status;
            transmission.ErrorMessage = errorMessage;
            if (status == TransmissionStatuses.Ok)
            {
                // Progress otherwise holds whatever the last upload event reported. It is set to
                // 100 only on Ok.
                transmission.Progress = 100.0;
            }

            var args = new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(
                transmission.Id,
                status == TransmissionStatuses.Ok ? ResourceAccess.Ok : ResourceAccess.Error,
                errorMessage ?? string.Empty));
            // The event is raised on the entry first, then on the manager. Both get the same args,
            // carrying the entry id and an empty string when there is no message.
            transmission.RaiseResourceItemAccessStatusChangeEvent(args);
            ResourceItemAccessStatusChangeEvent?.Invoke(this, args);

            // Finishing frees a slot for the next Waiting file. NetError entries are left for the
            // timer.
            SendNext(false);
        }

        #endregion Upload

        #region Download

        public void DownloadFile(string remoteUri)
        {
            // The destination is the last segment of the address string, so a query string stays
            // part of the name: "a.png?v=1".
            DownloadFile(remoteUri, Path.GetFileName(remoteUri));
        }

        public void DownloadFile(string remoteUri, string destinationFileName)
        {
            // Blocks the caller until the file is written. Errors are thrown to the caller.
            DownloadAsync(remoteUri, destinationFileName, null).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Without a destination the file is saved under the last part of its address.
        /// </summary>
        public void DownloadFileAsync(string uriStr, Action<bool, string> OnDownloadFileCompleted, Action<int, string> OnDownloadProgressChanged, int tryRestarting = 0, int timeMs = 0)
        {
            DownloadFileAsync(uriStr, Path.GetFileName(uriStr), OnDownloadFileCompleted, OnDownloadProgressChanged, tryRestarting, timeMs);
        }

        /// <summary>
        /// Tries once, then up to tryRestarting more times, waiting timeMs before each retry. The
        /// callbacks get the destination name.
        /// </summary>
        public void DownloadFileAsync(string uriStr, string destinationFileName, Action<bool, string> OnDownloadFileCompleted, Action<int, string> OnDownloadProgressChanged, int tryRestarting = 0, int timeMs = 0)
        {
            Task.Run(async () =>
            {
                var success = false;
                // For example, tryRestarting 2 allows at most 3 attempts. A negative value makes
                // none and reports false.
                for (var attempt = 0; attempt <= tryRestarting && !success; attempt++)
                {
                    if (attempt > 0)
                    {
                        // The delay applies only between attempts, not before the first one.
                        await Task.Delay(timeMs);
                    }

                    try
                    {
                        await DownloadAsync(uriStr, destinationFileName,
                            percent => OnDownloadProgressChanged?.Invoke(percent, destinationFileName));
                        success = true;
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"Download {uriStr} (attempt {attempt + 1}): {e.Message} {e.StackTrace}", e);
                    }
                }

                // Called once, after the last attempt, on a pool thread.
                OnDownloadFileCompleted?.Invoke(success, destinationFileName);
            });
        }

        public void DownloadFileAsync(string uriStr, Action<bool> OnDownloadFileCompleted, Action<int> OnDownloadProgressChanged, int tryRestarting = 0, int timeMs = 0)
        {
            DownloadFileAsync(uriStr,
                (success, fileName) => OnDownloadFileCompleted?.Invoke(success),
                (percent, fileName) => OnDownloadProgressChanged?.Invoke(percent),
                tryRestarting, timeMs);
        }

        public void DownloadFileAsync(string uriStr, string destinationFileName, Action<bool> OnDownloadFileCompleted)
        {
            DownloadFileAsync(uriStr, destinationFileName, (success, fileName) => OnDownloadFileCompleted?.Invoke(success), null);
        }

        /// <summary>
        /// Size of the remote file as the server announces it (HEAD), or -1.
        /// </summary>
        public long GetFileSize(string fullPath)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, fullPath);
                // A missing Content-Length and error statuses both give -1.
                using var response = HttpClient.Send(request);
                response.EnsureSuccessStatusCode();
                return response.Content.Headers.ContentLength ?? -1;
            }
            catch (Exception e)
            {
                Logger.Error($"GetFileSize {fullPath}: {e.Message}", e);
                return -1;
            }
        }

        private async Task DownloadAsync(string uri, string destinationFileName, Action<int> onProgress)
        {
            // ResponseHeadersRead lets the body be read as it arrives, so progress can be reported
            // during the download.
            using var response = await HttpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            var total = response.Content.Headers.ContentLength ?? -1;
            using var input = await response.Content.ReadAsStreamAsync();
            // The whole file is buffered in memory and written in one go, so a failed download
            // writes nothing.
            using var data = new MemoryStream();
            var buffer = new byte[BufferSize];
            var lastPercent = -1;
            int read;
            while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                data.Write(buffer, 0, read);
                // Example: 81920 of 200000 bytes gives 40, because long division truncates 40.96.
                // With an unknown length, percent stays -1 and is never reported.
                var percent = total > 0 ? (int)(data.Length * 100 / total) : -1;
                // Progress is reported only when the percentage grows.
                if (percent > lastPercent)
                {
                    lastPercent = percent;
                    onProgress?.Invoke(percent);
                }
            }

            _storageManager.WriteFile(destinationFileName, data.ToArray());
        }

        #endregion Download
    }
}
