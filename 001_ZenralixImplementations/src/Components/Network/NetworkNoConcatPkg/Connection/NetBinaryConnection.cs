/*
 * Uploads a command body plus a file to Address as a series of HTTP requests of at most
 * PortionSize bytes, then turns the server's answer into a status, error message and data on a
 * shared ReplyImpl. The first request carries the JSON body, a separator and the start of the
 * file; later requests carry only file bytes, each tagged with headers giving its offset, the
 * total size and whether it is the last. GetReply and GetReplyAsync run GetResponseData on a task.
 * GetResponseData builds each chunk with CreateRequest, reads it with GetAnswer (or
 * ProcessedErrorResponse on a WebException), and passes the final answer to GetResponseFrom.
 * FillReply then stores the data and parser and marks the reply Completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Reply;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Connection;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection
{
    /// <summary>
    /// One instance holds the request settings and a single ReplyImpl, and every status, message
    /// and progress value found while sending is written into that reply.
    /// </summary>
    public class NetBinaryConnection : INetConnection
    {
        /// <summary>
        /// Per-request timeout in milliseconds. CreateRequest multiplies it by one plus the number
        /// of whole portions in the chunk.
        /// </summary>
        private const int RequestTimeout = 90000;
        /// <summary>
        /// These codes are compared with the status field of the parsed response body in
        /// GetResponseFrom, not with HTTP status codes.
        /// </summary>
        private const int UserMessageStatusCode = 1;
        private const int NoAvailableToUpdate = 403;
        private const int UnauthorizedStatusCode = 6;
        private const int IncorrectNewPasswordError = 16;
        private const int NeedChangePassword = 20;
        private const int SystemHasExpired = 29;
        private const int NeedAdditionalForce = 1401;

        private const string KeySession = "session";
        private const string KeyCmd = "cmd";
        private const string KeyRequestId = "request_id";

        /// <summary>
        /// Appended only to logged responses, so the end of a response can be seen in the log.
        /// </summary>
        private const string ResponseEndSymbols = "$%$";

        /// <summary>
        /// Upload progress is reported as a percentage, and this value marks a finished upload.
        /// </summary>
        private const double CompleteResult = 100.0;

        /// <summary>
        /// A body whose text contains this command is cut at its first 0x03 byte before it is
        /// parsed as JSON. See GetBodyWithoutBinary.
        /// </summary>
        private const string CmdFileCreate = "files/create";
        private const string NullString = "null";

        private string _method;
        private string _contentType;
        private byte[] _body;
        private byte[] _bodyBinary;
        private string _address;
        private IParser _requestParser;
        private WebHeaderCollection _headers;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NetBinaryConnection>();
        /// <summary>
        /// Static, so a path set through SetCertificatePath on any instance is used by
        /// CreateRequest on every instance.
        /// </summary>
        private static string _certificatePath;

        #region Properties
        public string Method
        {
            get
            {
                return _method;
            }

            set
            {
                _method = value;
            }
        }

        public string ContentType
        {
            get
            {
                return _contentType;
            }

            set
            {
                _contentType = value;
            }
        }

        public byte[] Body
        {
            get
            {
                // Returns an empty array instead of null. ChangeValueByKey and
                // GetBodyWithoutBinary read the _body field directly, so they do not get this
                // fallback.
                return _body ?? (_body = new byte[0]);
            }

            set
            {
                _body = value;
            }
        }

        public byte[] BodyBinary
        {
            // Read only by GetResponseDataDeprecated, which joins Body, the separator and this
            // array into one buffer before sending it.
            get
            {
                return _bodyBinary ?? (_bodyBinary = new byte[0]);
            }

            set
            {
                _bodyBinary = value;
            }
        }

        /// <summary>
        /// File source for GetResponseData. It must be set and seekable, because Length and
        /// Position are used. GetResponseData closes it only after the last chunk of a multi-chunk
        /// upload.
        /// </summary>
        public FileStream BodyStream { get; set; }

        private RequestPriority _priority;
        public RequestPriority Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        private bool _headerPackageInfo;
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

        private string _versionData;
        public string VersionData
        {
            get
            {
                return _versionData;
            }
            set
            {
                _versionData = value;
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        public string Proxy { get; set; }
        public string Port { get; set; }

        /// <summary>
        /// Optional map from server status codes to messages, used by ObtainErrorMessage. A null
        /// map falls back to a generic message.
        /// </summary>
        public Dictionary<int, string> NetworkStatuses { get; set; }

        public IParser RequestParser
        {
            get
            {
                return _requestParser;
            }
            set
            {
                _requestParser = value;
            }
        }

        public WebHeaderCollection Headers
        {
            get
            {
                return _headers ?? (_headers = new WebHeaderCollection());
            }
            set
            {
                _headers = value;
            }
        }

        /// <summary>
        /// Maximum bytes per request. It must be positive: CreateRequest divides by it, and the
        /// chunk sizes in GetResponseData are derived from it.
        /// </summary>
        public int PortionSize { get; set; }

        /// <summary>
        /// Shared by every call on this instance. Callers get this same object from Reply, GetReply
        /// and GetReplyAsync.
        /// </summary>
        protected ReplyImpl _reply = new ReplyImpl();
        #endregion
        public NetBinaryConnection(IInternetConnectionChecker internetConnectionChecker)
        {
            _internetConnectionChecker = internetConnectionChecker;
        }

        #region Methods:public
        public IReply Reply
        {
            get { return _reply; }
        }

        public void UpdateSession(string newSession)
        {
            ChangeValueByKey(newSession, KeySession);
        }

        public void UpdateRequestId(string requestId)
        {
            ChangeValueByKey(requestId, KeyRequestId);
        }

        /// <summary>
        /// The task starts immediately. If GetResponseData throws, for example on an empty file,
        /// the task faults and FillReply is not called, so the reply stays in the Connected state.
        /// </summary>
        public Task<IReply> GetReplyAsync()
        {
            _reply.State = States.Reply.Connected;

            var netGettingStack = new Task<IReply>(FillReplyAfterGettingDataFromNet);
            netGettingStack.Start();

            return netGettingStack;
        }

        /// <summary>
        /// Returns before any data is sent. The reply is completed later on another thread by
        /// FinishingGetData, so callers must wait for the reply to finish, not read it right away.
        /// </summary>
        public IReply GetReply()
        {
            _reply.State = States.Reply.Connected;

            StartGettingData();
            return _reply;
        }
        #endregion

        #region Methods:private
        /// <summary>
        /// Rewrites one top-level field of the JSON body and replaces _body with the compact
        /// result. An empty value leaves the body unchanged. A body that is not a JSON object, or
        /// an unset body, makes the parse or decode throw; the exception is logged and rethrown.
        /// </summary>
        private void ChangeValueByKey(string value, string key)
        {
            if (value == string.Empty)
            {
                return;
            }

            var stringResult = System.Text.Encoding.UTF8.GetString(_body);
            try
            {
                var json = Newtonsoft.Json.Linq.JObject.Parse(stringResult);
                json[key] = value;
                var data = json.ToString(Newtonsoft.Json.Formatting.None);
                _body = System.Text.Encoding.UTF8.GetBytes(data);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                throw e;
            }
        }

        /// <summary>
        /// Used by CreateRequest to copy the session and command into headers. A missing key, a
        /// JSON null or an unparsable body all yield an empty string, so the header is still added.
        /// </summary>
        private string GetDataFromBodyByKey(string key)
        {
            var strBody = GetBodyWithoutBinary();
            try
            {
                var json = Newtonsoft.Json.Linq.JObject.Parse(strBody);
                return json[key]?.ToString() ?? string.Empty;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                return string.Empty;
            }
        }

        /// <summary>
        /// For a file-create body, only the bytes before the first 0x03 are decoded. Without this
        /// cut, the extra bytes would make the JSON parse in GetDataFromBodyByKey fail.
        /// </summary>
        private string GetBodyWithoutBinary()
        {
            var strBody = System.Text.Encoding.UTF8.GetString(_body);

            if (strBody.IndexOf(CmdFileCreate, StringComparison.InvariantCulture) >= 0)
            {
                strBody = System.Text.Encoding.UTF8.GetString(_body.TakeWhile(t => t != 0x03).ToArray());
            }

            return strBody;
        }

        /// <summary>
        /// Runs on the task started by GetReplyAsync. Exceptions from GetResponseData are not
        /// caught here.
        /// </summary>
        protected virtual IReply FillReplyAfterGettingDataFromNet()
        {
            var responseData = GetResponseData();
            FillReply(responseData);

            return _reply;
        }

        /// <summary>
        /// The continuation runs whether GetResponseData succeeds or throws, so FinishingGetData
        /// always completes the reply.
        /// </summary>
        private void StartGettingData()
        {
            Task.Factory.StartNew<string>(GetResponseData).ContinueWith(FinishingGetData);
        }

        /// <summary>
        /// Returns the Response field of the parsed final answer, or an empty string when offline.
        /// The outcome is reported through _reply.Status: GetAnswer sets it to Success,
        /// ProcessedErrorResponse sets it to an HTTP error status, and GetResponseFrom sets it from
        /// the server's status code.
        /// </summary>
        protected virtual string GetResponseData()
        {
            var responseData = string.Empty;
            var dataResponse = string.Empty;

            // Fail is the default outcome, and it stays when a request throws something other than
            // a WebException or returns a non-OK response.
            _reply.Status = Statuses.NetOperation.Fail;
            
            // When offline, nothing is sent or parsed, and the reply keeps the Offline status and
            // empty data.
            if (_internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Disconnected)
            {
                _reply.Status = Statuses.NetOperation.Offline;
                Logger.Debug("--- Try send --- Statuses.NetOperation.Offline");
                return responseData;
            }

            // The first chunk is a full portion, or the whole request when it fits in one.
            // Example: a 100-byte body, a 2-byte separator and a 2500-byte file give requestLength
            // 2602, so with PortionSize 1000 the first chunk is 1000 bytes.
            long partialRequestLength = PortionSize;

            var streamLength = BodyStream.Length;
            
            var requestLength = Body.Length + NetConstantData.Separator.Length + streamLength;

            if (requestLength < PortionSize)
            {
                partialRequestLength = requestLength; 
            }

            var firstPartialRequest = new byte[partialRequestLength];

            // Room left in the first chunk for file bytes after the body and separator: 1000 - 100
            // - 2 = 898 in the example. The body and separator must fit within one portion, or
            // this length is negative and the allocation throws.
            var streamFirstPart = new byte[partialRequestLength - Body.Length - NetConstantData.Separator.Length];

            Body.CopyTo(firstPartialRequest, 0);
            NetConstantData.Separator.CopyTo(firstPartialRequest, Body.Length);
            BodyStream.Position = 0;
            var alreadyRead = BodyStream.Read(streamFirstPart, 0, (Int32)(partialRequestLength - Body.Length - NetConstantData.Separator.Length));
            streamFirstPart.CopyTo(firstPartialRequest, Body.Length + NetConstantData.Separator.Length);

            // An empty file reads 0 bytes here and throws. On the GetReply path, FinishingGetData
            // turns this into a Fail reply.
            if (alreadyRead == 0)
            {
                throw new InvalidOperationException("End of file reached before expected");
            }

            // The first chunk is sent at offset 0. The total size counts the body and separator as
            // well as the file, and the chunk is marked last only when the whole request fits in
            // one portion.
            var request = CreateRequest(firstPartialRequest, 0, (int)requestLength, (requestLength <= PortionSize));

            Logger.Debug("--- Try send --- WebRequest created");

            // The checksum is used only in log lines. The reads below set Position explicitly, so
            // they do not depend on where the checksum leaves the stream.
            var crc32 = new Crc32();
            uint crc32Value = crc32.ComputeChecksum(BodyStream);

            Logger.Trace($"--- Try send --- file binary data crc32 = {crc32Value}, size = {streamLength}, " +
                         $"Priority = {Priority}, request = {GetHeadersForLog(request)}");

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                dataResponse = GetAnswer(request);
                sw.Stop();
                Logger.Debug("--- Execution time --- GetAnswer (request) -> " +
                                $"file binary data crc32 = {crc32Value}, size = {streamLength}, " +
                                $"time = {sw.ElapsedMilliseconds}");

                Logger.Debug($"Host = {_address} Request file binary data crc32 = {crc32Value}, size = {streamLength} Response = {dataResponse}{ResponseEndSymbols}");
            }
            catch (WebException e)
            {
                _reply.Status = Statuses.NetOperation.Fail;
                Logger.Trace("Statuses.NetOperation.Fail");

                var msg = $"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace} " +
                          $"file binary data crc32 = {crc32Value}, size = {streamLength}";

                Logger.Error(msg, e);
                responseData = ProcessedErrorResponse(e);
            }
            catch (Exception ex)
            {
                var msg = $"Request ID = {_reply.Id} Exception = {ex.Message} {ex.StackTrace} " +
                          $"file binary data crc32 = {crc32Value}, size = {streamLength}";

                Logger.Error(msg, ex);
            }

            // A single-chunk upload (no longer than one portion) ends here and does not report
            // 100% progress.
            if (requestLength <= PortionSize)
            {
                responseData = GetResponseFrom(dataResponse);
                return responseData;
            }

            // From here, i is an offset into the file, starting after the file bytes sent in the
            // first chunk. The loop sends full portions while more than one portion of the file
            // still lies beyond i.
            var i = alreadyRead;
            for (; i + PortionSize < streamLength; i += PortionSize)
            {
                // Progress is the file offset over the full request length. In the example, the
                // first loop pass reports 898 * 100 / 2602, about 34.5 percent.
                _reply.UpdateUploadState(i * CompleteResult / requestLength);

                if (_internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Disconnected)
                {
                    _reply.Status = Statuses.NetOperation.Offline;
                    Logger.Debug("--- Try send --- Statuses.NetOperation.Offline");
                    return responseData;
                }

                try
                {
                    // In the multi-chunk case partialRequestLength equals PortionSize, so each
                    // pass reads a full portion into the reused buffer. In the example, the pass
                    // at i = 898 reads 1000 bytes, and the next i is 1898, where the loop ends
                    // because 2898 is not below 2500.
                    BodyStream.Position = i;
                    var toRead = (Int32)Math.Min(partialRequestLength, BodyStream.Length - i);
                    alreadyRead = BodyStream.Read(firstPartialRequest, 0, toRead);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                }

                if (alreadyRead == 0)
                {
                    throw new InvalidOperationException("End of file reached before expected");
                }

                // Later chunks pass the file offset i as the already-read value, while the total
                // stays requestLength.
                request = CreateRequest(firstPartialRequest, i, (Int32)requestLength, false);

                Logger.Trace("--- Try send --- WebRequest created");
                Logger.Trace($"--- Try send --- Priority = {Priority}, " +
                             $"request = {GetHeadersForLog(request)}");

                try
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    dataResponse = GetAnswer(request);
                    sw.Stop();
                    Logger.Debug($"--- Execution time --- GetAnswer (request) -> time = {sw.ElapsedMilliseconds}");
                    Logger.Debug($"Host = {_address} Request file binary data crc32 = {crc32Value}, size = {streamLength} Response = {dataResponse}{ResponseEndSymbols}");
                }
                catch (WebException e)
                {
                    _reply.Status = Statuses.NetOperation.Fail;
                    Logger.Trace("Statuses.NetOperation.Fail");
                    Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);

                    responseData = ProcessedErrorResponse(e);
                }
                catch (Exception e)
                {
                    Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);
                }
            }

            // The last chunk carries the rest of the file from i: between one byte and one portion.
            firstPartialRequest = new byte[BodyStream.Length - i];
            BodyStream.Position = i;
            alreadyRead = BodyStream.Read(firstPartialRequest, 0, firstPartialRequest.Length);

            if (alreadyRead == 0)
            {
                throw new InvalidOperationException("End of file reached before expected");
            }

            // The final chunk is marked last. In the example it holds the 602 bytes from offset
            // 1898.
            request = CreateRequest(firstPartialRequest, i, (Int32)requestLength, true);

            Logger.Trace("--- Try send --- WebRequest created");
            Logger.Trace($"--- Try send --- Priority = {Priority}, " +
                         $"request = {GetHeadersForLog(request)}");

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                dataResponse = GetAnswer(request);
                sw.Stop();
                Logger.Debug($"--- Execution time --- GetAnswer2 (request) -> time = {sw.ElapsedMilliseconds}");
                Logger.Debug($"Host = {_address} Request file binary data crc32 = {crc32Value}, size = {streamLength} Response = {dataResponse}{ResponseEndSymbols}");
            }
            catch (WebException e)
            {
                _reply.Status = Statuses.NetOperation.Fail;
                Logger.Trace("Statuses.NetOperation.Fail");
                Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);

                responseData = ProcessedErrorResponse(e);
            }
            catch (Exception exception)
            {
                Logger.Error($"Request ID = {_reply.Id} Exception = {exception.Message} {exception.StackTrace}", exception);
            }

            // Only the last answer is parsed. Answers to earlier chunks are read but not kept,
            // apart from an error body from ProcessedErrorResponse, which this assignment also
            // replaces.
            responseData = GetResponseFrom(dataResponse);
            BodyStream.Close();
            _reply.UpdateUploadState(CompleteResult);

            return responseData;
        }

        /// <summary>
        /// Older variant that keeps the whole request in memory. Offsets and the total size refer
        /// to the combined body, separator and binary buffer, not to the file alone.
        /// </summary>
        private string GetResponseDataDeprecated()
        {
            var responseData = string.Empty;
            var dataResponse = string.Empty;

            _reply.Status = Statuses.NetOperation.Fail;
            
            if (_internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Disconnected)
            {
                _reply.Status = Statuses.NetOperation.Offline;
                Logger.Debug("--- Try send --- Statuses.NetOperation.Offline");
                return responseData;
            }

            // Example: a combined length of 2500 with PortionSize 1000 sends bytes 0 to 999, then
            // 1000 to 1999 in the loop, then the last 500 bytes from offset 2000.
            var requestData = (Body.Concat(NetConstantData.Separator).Concat(BodyBinary)).ToArray();

            var binaryLength = BodyBinary.Length;

            var partialSize = PortionSize;

            if (requestData.Length < PortionSize)
            {
                partialSize = requestData.Length;
            }

            var partialRequest = new byte[partialSize];

            Array.Copy(requestData, 0, partialRequest, 0, partialSize);

            // This test uses a strict less-than. With a combined length exactly equal to
            // PortionSize, the first request is not marked last, the loop is skipped, and the
            // final request carries zero bytes at offset PortionSize.
            var request = CreateRequest(partialRequest, 0, requestData.Length, (requestData.Length < PortionSize));

            Logger.Trace("--- Try send --- WebRequest created");
            
            var crc32 = new Crc32();
            uint crc32Value = crc32.ComputeChecksum(BodyBinary);

            Logger.Trace($"--- Try send --- file binary data crc32 = {crc32Value}, size = {binaryLength}, " +
                         $"Priority = {Priority}, request = {GetHeadersForLog(request)}");

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                dataResponse = GetAnswer(request);
                sw.Stop();
                Logger.Debug("--- Execution time --- GetAnswer (request) -> " +
                                $"file binary data crc32 = {crc32Value}, size = {binaryLength}, " +
                                $"time = {sw.ElapsedMilliseconds}");
                Logger.Debug($"Host = {_address} Request file binary data crc32 = {crc32Value}, size = {binaryLength} Response = {dataResponse}{ResponseEndSymbols}");
            }
            catch (WebException e)
            {
                _reply.Status = Statuses.NetOperation.Fail;
                Logger.Trace("Statuses.NetOperation.Fail");

                var msg = $"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace} " +
                          $"file binary data crc32 = {crc32Value}, size = {binaryLength}";

                Logger.Error(msg, e);
                responseData = ProcessedErrorResponse(e);
            }
            catch (Exception ex)
            {
                var msg = $"Request ID = {_reply.Id} Exception = {ex.Message} {ex.StackTrace} " +
                          $"file binary data crc32 = {crc32Value}, size = {binaryLength}";

                Logger.Error(msg, ex);
            }

            if (requestData.Length < PortionSize)
            {
                responseData = GetResponseFrom(dataResponse);
                return responseData;
            }

            var i = PortionSize;
            for (; i + PortionSize < requestData.Length; i += PortionSize)
            {
                _reply.UpdateUploadState(i * CompleteResult / requestData.Length);

                if (_internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Disconnected)
                {
                    _reply.Status = Statuses.NetOperation.Offline;
                    Logger.Debug("--- Try send --- Statuses.NetOperation.Offline");
                    return responseData;
                }

                Array.Copy(requestData, i, partialRequest, 0, partialSize);

                request = CreateRequest(partialRequest, i, requestData.Length, false);

                Logger.Trace("--- Try send --- WebRequest created");
                Logger.Trace($"--- Try send --- Priority = {Priority}, " +
                             $"request = {GetHeadersForLog(request)}");

                try
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    dataResponse = GetAnswer(request);
                    sw.Stop();
                    Logger.Debug($"--- Execution time --- GetAnswer (request) -> time = {sw.ElapsedMilliseconds}");
                    Logger.Debug($"Host = {_address} Request file binary data crc32 = {crc32Value}, size = {binaryLength} Response = {dataResponse}{ResponseEndSymbols}");
                }
                catch (WebException e)
                {
                    _reply.Status = Statuses.NetOperation.Fail;
                    Logger.Trace("Statuses.NetOperation.Fail");
                    Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);

                    responseData = ProcessedErrorResponse(e);
                }
                catch (Exception e)
                {
                    Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);
                }
            }

            partialRequest = new byte[requestData.Length - i];
            Array.Copy(requestData, i, partialRequest, 0, requestData.Length - i);

            request = CreateRequest(partialRequest, i, requestData.Length, true);

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                dataResponse = GetAnswer(request);
                sw.Stop();
                Logger.Debug($"--- Execution time --- GetAnswer2 (request) -> time = {sw.ElapsedMilliseconds}");
                Logger.Debug($"Host = {_address} Request file binary data crc32 = {crc32Value}, size = {binaryLength} Response = {dataResponse}{ResponseEndSymbols}");
            }
            catch (WebException e)
            {
                _reply.Status = Statuses.NetOperation.Fail;
                Logger.Trace("Statuses.NetOperation.Fail");
                Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);

                responseData = ProcessedErrorResponse(e);
            }
            catch (Exception exception)
            {
                Logger.Error($"Request ID = {_reply.Id} Exception = {exception.Message} {exception.StackTrace}", exception);
            }

            responseData = GetResponseFrom(dataResponse);
            _reply.UpdateUploadState(CompleteResult);

            return responseData;
        }

        /// <summary>
        /// Builds a copy of the request headers for logging, with the session value replaced by
        /// asterisks. The request's own headers are not changed. A null request or header
        /// collection logs as the text null.
        /// </summary>
        private static string GetHeadersForLog(WebRequest request)
        {
            if (request?.Headers == null)
            {
                return NullString;
            }

            var headers = new WebHeaderCollection();
            foreach (var key in request.Headers.AllKeys)
            {
                headers[key] = string.Equals(key, "Params-Session", StringComparison.OrdinalIgnoreCase)
                    ? "***"
                    : request.Headers[key];
            }

            return headers.ToString();
        }

        /// <summary>
        /// Builds the request, adds its headers, and writes the body into the request stream before
        /// returning. The answer is read later by GetAnswer. A failure while writing the body is
        /// logged, and the request is still returned.
        /// </summary>
        protected virtual WebRequest CreateRequest(byte[] body, int alreadyRead, int totalSize, bool isLAst = false)
        {
            X509Certificate cert = null;

            // The callback is assigned to the process-wide ServicePointManager, so it applies to
            // other HTTPS requests in the process as well. If the certificate file cannot be
            // loaded, neither the callback nor a client certificate is set, and the request goes
            // ahead without them.
            if (!string.IsNullOrEmpty(_certificatePath))
            {
                try
                {
                    cert = X509Certificate.CreateFromCertFile(_certificatePath);
                    ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
                }
                catch (Exception e)
                {
                    Logger.Debug($"X509Certificate CreateFromCertFile Exception: {e.Message} {e.StackTrace}");
                }
            }

            var request = (HttpWebRequest)WebRequest.Create(Address);

            if (cert != null)
            {
                request.ClientCertificates.Add(cert);
            }

            // Headers set by the caller come first. The fixed headers below are then added to the
            // collection used by this request.
            request.Headers = Headers;

            request.Method = Method;
            // Integer division adds one timeout period per whole portion. A chunk smaller than
            // PortionSize gets 90000 ms, and a chunk exactly one portion long gets 180000 ms.
            var timeout = RequestTimeout * (1 + (int)(body.Length / PortionSize));
            request.Timeout = timeout;
            request.ContentType = ContentType;
            request.ContentLength = body.Length;

            request.Headers.Add("Accept-Encoding", "gzip");
            // The session and command come from the JSON body. If UpdateSession changed the body,
            // the session header carries the new value.
            request.Headers.Add("Params-Session", GetDataFromBodyByKey(KeySession));
            request.Headers.Add("Params-Cmd", GetDataFromBodyByKey(KeyCmd));
            request.Headers.Add("Streamline-Is-Last", isLAst ? "true" : "false");
            request.Headers.Add("Streamline-Total-Size", totalSize.ToString());
            request.Headers.Add("Streamline-Already-Read", alreadyRead.ToString());

            // The priority header is sent only when HeaderPackageInfo is set. Its value is the
            // enum's numeric value as text.
            if (HeaderPackageInfo)
            {
                var priority = Convert.ToString(Convert.ToInt16(Priority));
                request.Headers.Add("X-Params-Priority", priority);
            }

            request.Headers.Add("App-Version", _versionData);
            request.Headers.Add("app-os", "ios");

            try
            {
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }

            return request;
        }

        /// <summary>
        /// Returns true only when the platform found no SSL policy errors, so a certificate with
        /// any policy error is rejected.
        /// </summary>
        private bool AcceptAllCertifications(object sender, X509Certificate certification, X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns the trimmed body text of an OK response, decompressed when a gzip header is
        /// present. A null or non-OK response returns an empty string and leaves the status
        /// unchanged. HttpWebRequest throws a WebException for error status codes, and callers
        /// handle that through ProcessedErrorResponse.
        /// </summary>
        protected virtual string GetAnswer(WebRequest request)
        {
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }

                // The check is on header values, not names: any header whose value is exactly gzip
                // selects decompression.
                if (IsGzipInHeaderExist(response.Headers))
                {
                    try
                    {
                        using (var decompressionStream = new GZipStream(response.GetResponseStream() ?? Stream.Null, CompressionMode.Decompress))
                        using (var stream = new StreamReader(decompressionStream))
                        {
                            _reply.Status = Statuses.NetOperation.Success;
                            return stream.ReadToEnd().Trim();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    }
                }
                else
                {
                    try
                    {
                        using (StreamReader stream = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                        {
                            _reply.Status = Statuses.NetOperation.Success;
                            return stream.ReadToEnd().Trim();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    }
                }
            }

            return string.Empty;
        }

        private static bool IsGzipInHeaderExist(WebHeaderCollection headers)
        {
            return headers.AllKeys.Select(key => headers[key]).Any(value => value == "gzip");
        }

        /// <summary>
        /// Sets the reply status from the HTTP error and returns the error body text. It defaults
        /// to HttpError, then 401 overrides it with ConnectionError and 500 with ServerError. A
        /// WebException with no response, such as a timeout, returns an empty string and leaves the
        /// status as it was.
        /// </summary>
        private string ProcessedErrorResponse(WebException e)
        {
            string responseData = string.Empty;

            // Disposing the response here also releases the connection once the error body has
            // been read.
            using (WebResponse response = e.Response)
            {
                var httpResponse = (HttpWebResponse)response;
                if (httpResponse != null)
                {
                    Logger.Debug($"Error code: {httpResponse.StatusCode}");
                    _reply.Status = Statuses.NetOperation.HttpError;
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _reply.Status = Statuses.NetOperation.ConnectionError;
                    }
                    if (httpResponse.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        _reply.Status = Statuses.NetOperation.ServerError;
                    }

                    responseData = GetErrorMessage(responseData, response);
                }
            }

            Logger.Debug("Error msg: " + responseData);
            return responseData;
        }

        /// <summary>
        /// Returns the response body as text, or the given answer unchanged when the response has
        /// no stream.
        /// </summary>
        private static string GetErrorMessage(string answer, WebResponse response)
        {
            using (Stream data = response.GetResponseStream())
            {
                if (data != null)
                {
                    using (var reader = new StreamReader(data))
                    {
                        answer = reader.ReadToEnd();
                    }
                }
            }

            Logger.Debug(answer);

            return answer;
        }

        /// <summary>
        /// Parses the final answer and maps a nonzero server status to a reply status and message.
        /// Status 0 leaves the status set earlier untouched. The parsed Response field is returned
        /// even when the status is an error. Any parse exception sets Fail with the message Parse
        /// error and returns an empty string.
        /// </summary>
        private string GetResponseFrom(string answer)
        {
            try
            {
                var parserResponse = new ParserResponse();
                var reply = parserResponse.Pars<ServerResponseData>(answer);

                // Every nonzero code starts as Error, and the cases below override it for codes
                // that need a more specific status.
                if (reply.Status != 0)
                {
                    _reply.Status = Statuses.NetOperation.Error;
                    switch (reply.Status)
                    {
                        case UserMessageStatusCode:
                            _reply.ErrorMessage = reply.ErrorMessage;
                            break;
                        // Example: code 6 gives ConnectionError with the NetworkStatuses text for
                        // 6, or Error with code 6 when there is no entry. Any message sent by the
                        // server is not used in this case.
                        case UnauthorizedStatusCode:
                            _reply.Status = Statuses.NetOperation.ConnectionError;
                            _reply.ErrorMessage = ObtainErrorMessage(reply.Status);
                            break;
                        // Code 29 gives Expired and prefers the server's message over the mapped
                        // one.
                        case SystemHasExpired:
                            _reply.Status = Statuses.NetOperation.Expired;
                            _reply.ErrorMessage = string.IsNullOrEmpty(reply.ErrorMessage)
                                ? ObtainErrorMessage(reply.Status) : reply.ErrorMessage;
                            break;
                        // This is the server status field, not HTTP 403. An empty server message
                        // falls back to a fixed English text.
                        case NoAvailableToUpdate:
                            _reply.ErrorMessage = reply.ErrorMessage;
                            if (string.IsNullOrEmpty(reply.ErrorMessage))
                            {
                                _reply.ErrorMessage = "No available to update";
                            }
                            break;
                        case IncorrectNewPasswordError:
                            _reply.ErrorMessage = reply.ErrorMessage;
                            if (string.IsNullOrEmpty(reply.ErrorMessage))
                            {
                                _reply.ErrorMessage = ObtainErrorMessage(reply.Status);
                            }
                            break;
                        // Tries the server's message first, then the NetworkStatuses entry or the
                        // generic code text from ObtainErrorMessage.
                        case NeedChangePassword:
                            _reply.ErrorMessage = reply.ErrorMessage;
                            if (string.IsNullOrEmpty(reply.ErrorMessage))
                            {
                                _reply.ErrorMessage = ObtainErrorMessage(reply.Status);
                            }
                            if (string.IsNullOrEmpty(reply.ErrorMessage))
                            {
                                _reply.ErrorMessage = "Please change password";
                            }
                            break;
                        // Keeps the server's message as is, even when it is empty.
                        case NeedAdditionalForce:
                            _reply.Status = Statuses.NetOperation.NeedAdditionalForce;
                            _reply.ErrorMessage = reply.ErrorMessage;
                            break;
                        default:
                            _reply.ErrorMessage = string.IsNullOrEmpty(reply.ErrorMessage)
                                ? ObtainErrorMessage(reply.Status)
                                : reply.ErrorMessage;
                            break;
                    }
                }

                // The Response field is returned on success and on error alike, so callers must
                // check the reply status.
                return reply.Response;
            }
            catch (Exception e)
            {
                _reply.Status = Statuses.NetOperation.Fail;
                _reply.ErrorMessage = "Parse error";
                Logger.Error("Parse error. " + e.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks up the code in NetworkStatuses and also stores a found text on the reply. When
        /// there is no map or no entry, TryGetValue leaves message null or empty, and the generic
        /// text is returned.
        /// </summary>
        private string ObtainErrorMessage(int statusCode)
        {
            string message = string.Empty;
            if (NetworkStatuses != null && NetworkStatuses.TryGetValue(statusCode, out message))
            {
                _reply.ErrorMessage = message;
            }

            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            // Example: code 16 with no entry in the map returns Error with code 16.
            return $"Error with code {statusCode}";
        }

        private void FinishingGetData(Task<string> getStringResponseTask)
        {
            // A fault from GetResponseData, such as the end-of-file exception, finishes the reply
            // as Fail with no data.
            if (getStringResponseTask.IsFaulted)
            {
                var e = getStringResponseTask.Exception.InnerException;
                Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);
                _reply.Status = Statuses.NetOperation.Fail;
                FillReply(string.Empty);
                return;
            }

            FillReply(getStringResponseTask.Result);
        }

        /// <summary>
        /// Runs on the background task. Data and Parser are set before the state changes to
        /// Completed and Finishing is called, so code reacting to completion sees both.
        /// </summary>
        private void FillReply(string stringResponse)
        {
            _reply.Data = stringResponse;
            _reply.Parser = _requestParser;

            _reply.State = States.Reply.Completed;
            _reply.Finishing();
        }
        #endregion

        /// <summary>
        /// Sets the static path read by CreateRequest, so the change affects every instance from
        /// its next request on.
        /// </summary>
        public void SetCertificatePath(string path)
        {
            _certificatePath = path;
        }
    }
}
