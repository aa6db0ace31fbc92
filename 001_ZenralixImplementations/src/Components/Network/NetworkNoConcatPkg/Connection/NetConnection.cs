/*
 * Sends one JSON command as an HTTP POST and turns the server's answer into a reply. GetReply and
 * GetReplyAsync mark the reply as on its way and then, on the thread pool, GetResponseData checks
 * connectivity, CreateRequest builds the request and writes the body, GetAnswer reads a 200
 * answer, and GetResponseFrom unwraps the envelope into status, error text and data.
 * FillReplyAfterGettingDataFromNet stores the data and parser, marks the reply Completed and
 * raises its finished event. The same _reply object serves every send, and UpdateSession and
 * UpdateRequestId rewrite the body between sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Reply;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Connection;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Services.Crypto;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection
{
    /// <summary>
    /// One JSON command: a single POST of Body to Address. The reply envelope is read with the
    /// same status codes as NetBinaryConnection, and its "response" becomes the reply data. The
    /// connection can be sent again (NetManager's resend queue) after UpdateSession/UpdateRequestId.
    /// </summary>
    public class NetConnection : INetConnection
    {
        /// <summary>
        /// Milliseconds allowed for one request.
        /// </summary>
        private const int RequestTimeout = 90000;
        /// <summary>
        /// Status codes inside the server's JSON envelope, not HTTP codes; GetResponseFrom and
        /// ObtainErrorMessage match on them, while HTTP errors are handled in
        /// ProcessedErrorResponse.
        /// </summary>
        private const int UserMessageStatusCode = 1;
        private const int UnauthorizedStatusCode = 6;
        private const int NeedChangePassword = 20;
        private const int SystemHasExpired = 29;
        private const int NoAvailableToUpdate = 403;
        private const int NeedAdditionalForce = 1401;

        /// <summary>
        /// Top-level keys of the JSON body that UpdateSession and UpdateRequestId overwrite, so
        /// they must match the names the request builder writes.
        /// </summary>
        private const string KeySession = "session";
        private const string KeyRequestId = "request_id";
        private const string AppOs = "ios";

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NetConnection>();

        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly ICertificatesSettings _certificatesSettings;
        private readonly ITranslationSettings _translationSettings;

        /// <summary>
        /// Created once and reused by every send, so a caller holding it from an earlier send sees
        /// the state and status of the next one.
        /// </summary>
        protected ReplyImpl _reply = new ReplyImpl();

        /// <summary>
        /// The crypto service is taken for the "encrypt" header, which this connection does not send.
        /// </summary>
        public NetConnection(IInternetConnectionChecker internetConnectionChecker, ICertificatesSettings certificatesSettings, ITranslationSettings translationSettings, ICryptoService cryptoService)
        {
            _internetConnectionChecker = internetConnectionChecker;
            _certificatesSettings = certificatesSettings;
            _translationSettings = translationSettings;
        }

        #region Properties
        public string Method { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// Defaults to empty so Body.Length is usable for ContentLength before a body is set.
        /// </summary>
        public byte[] Body { get; set; } = new byte[0];

        public string Address { get; set; }

        public IParser RequestParser { get; set; }

        public RequestPriority Priority { get; set; }

        public bool HeaderPackageInfo { get; set; }

        public string VersionData { get; set; }

        /// <summary>
        /// Extra headers, copied onto every request this connection sends.
        /// </summary>
        public WebHeaderCollection Headers { get; set; }

        /// <summary>
        /// Optional texts per envelope status; ObtainErrorMessage prefers a non-empty entry here
        /// over its built-in texts.
        /// </summary>
        public Dictionary<int, string> NetworkStatuses { get; set; }

        public IReply Reply => _reply;
        #endregion

        #region Methods:public
        /// <summary>
        /// Rewrites the "session" key in Body so that a resend carries the new session; it must run
        /// before GetReply to take effect.
        /// </summary>
        public void UpdateSession(string session)
        {
            ChangeValueByKey(session, KeySession);
        }

        public void UpdateRequestId(string requestId)
        {
            ChangeValueByKey(requestId, KeyRequestId);
        }

        /// <summary>
        /// Returns at once; the reply raises FinishedEvent when the answer is read.
        /// </summary>
        public IReply GetReply()
        {
            // The state is set before the task starts, so the caller sees Connected or REPEATED as
            // soon as this returns.
            MarkSending();
            Task.Run(FillReplyAfterGettingDataFromNet);
            return _reply;
        }

        public Task<IReply> GetReplyAsync()
        {
            MarkSending();
            // The task yields the same _reply instance that GetReply returns.
            return Task.Run(FillReplyAfterGettingDataFromNet);
        }
        #endregion

        #region Methods:protected
        /// <summary>
        /// Builds the POST and writes Body into it.
        /// </summary>
        protected virtual WebRequest CreateRequest()
        {
            // Address must be an http or https URI; any other scheme makes the cast throw, which
            // GetResponseData logs and turns into an empty answer with status Fail.
            var request = (HttpWebRequest)WebRequest.Create(Address);
            request.Method = Method;
            request.ContentType = ContentType;
            request.Timeout = RequestTimeout;
            request.ConnectionGroupName = NetConstantData.ConnectionGroupName;
            request.AutomaticDecompression = DecompressionMethods.GZip;

            if (Headers != null)
            {
                // Extra headers are copied first, so the fixed headers set below replace any of
                // the same name.
                foreach (var key in Headers.AllKeys)
                {
                    request.Headers[key] = Headers[key];
                }
            }

            request.Headers[NetConstantData.AppVersion] = VersionData;
            request.Headers[NetConstantData.AppOs] = AppOs;
            request.Headers[NetConstantData.HeaderLang] = _translationSettings?.LanguageAcronym;

            if (HeaderPackageInfo)
            {
                // The priority goes out as its numeric enum value, e.g. a member with value 2 is
                // sent as "2".
                request.Headers[NetConstantData.HeaderSlPriority] = Convert.ToString(Convert.ToInt16(Priority));
            }

            if (_certificatesSettings?.CertificatePinning == true)
            {
                request.ServerCertificateValidationCallback = IsPinnedCertificate;
            }

            // ContentLength has to be set before GetRequestStream; opening the stream starts the
            // connection, so CreateRequest itself can throw a WebException, which GetResponseData
            // catches.
            request.ContentLength = Body.Length;
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(Body, 0, Body.Length);
            }

            return request;
        }

        /// <summary>
        /// The status is Fail until a 200 answer is read; then the envelope decides it.
        /// </summary>
        protected virtual string GetResponseData()
        {
            // Reset on each send because _reply carries the status and message of any earlier
            // send.
            _reply.Status = Statuses.NetOperation.Fail;
            _reply.ErrorMessage = null;

            // No request is made when offline; the reply gets Offline and empty data.
            if (_internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline)
            {
                _reply.Status = Statuses.NetOperation.Offline;
                Logger.Debug("--- Try send --- Statuses.NetOperation.Offline");
                return string.Empty;
            }

            string answer;
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                answer = GetAnswer(CreateRequest());
                Logger.Debug($"Host = {Address} Request id = {_reply.Id} time = {sw.ElapsedMilliseconds} Response = {answer}");
            }
            catch (WebException e)
            {
                Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);
                // An HTTP error response yields its body as data and a status chosen from its
                // code.
                return ProcessedErrorResponse(e);
            }
            catch (Exception e)
            {
                Logger.Error($"Request ID = {_reply.Id} Exception = {e.Message} {e.StackTrace}", e);
                // Any other failure leaves status Fail with no error message.
                return string.Empty;
            }

            // HttpWebRequest throws for 4xx and 5xx, so a non-200 answer reaching here is another
            // 2xx or 3xx; its empty text fails to parse and ends as Fail with "Parse error".
            return GetResponseFrom(answer);
        }
        #endregion

        #region Methods:private
        private void MarkSending()
        {
            // A connection sent again after it completed is REPEATED while it is on the way, so the
            // resend queue does not send it twice.
            _reply.State = _reply.State == States.Reply.Completed ? States.Reply.REPEATED : States.Reply.Connected;
        }

        private IReply FillReplyAfterGettingDataFromNet()
        {
            var responseData = GetResponseData();

            // Data and parser are filled before the state turns Completed and the event fires, so
            // handlers see a complete reply.
            _reply.Data = responseData;
            _reply.Parser = RequestParser;
            _reply.State = States.Reply.Completed;
            // The event is raised on a thread-pool thread, so handlers that touch the UI have to
            // switch threads themselves.
            _reply.Finishing();

            return _reply;
        }

        private string GetAnswer(WebRequest request)
        {
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }

                // A missing stream reads as an empty string instead of throwing.
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    // Success here only means HTTP 200; GetResponseFrom can still replace it from
                    // the envelope status.
                    _reply.Status = Statuses.NetOperation.Success;
                    return reader.ReadToEnd().Trim();
                }
            }
        }

        /// <summary>
        /// An HTTP error keeps its own status (401 ConnectionError, 500 ServerError, others
        /// HttpError) and its body as data; no answer at all stays Fail, or Timeout.
        /// </summary>
        private string ProcessedErrorResponse(WebException e)
        {
            // A timeout has no response, so it returns empty below with status Timeout.
            if (e.Status == WebExceptionStatus.Timeout)
            {
                _reply.Status = Statuses.NetOperation.Timeout;
            }

            // Failures without an HTTP response, such as a refused connection, keep the Fail
            // status set in GetResponseData.
            if (e.Response is not HttpWebResponse response)
            {
                return string.Empty;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
            {
                Logger.Debug($"Error code: {response.StatusCode}");
                _reply.Status = response.StatusCode switch
                {
                    HttpStatusCode.Unauthorized => Statuses.NetOperation.ConnectionError,
                    HttpStatusCode.InternalServerError => Statuses.NetOperation.ServerError,
                    _ => Statuses.NetOperation.HttpError
                };
                // E.g. a 404 answer gives status HttpError and the message "Error with code 404".
                _reply.ErrorMessage = $"Error with code {(int)response.StatusCode}";
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Status 0 is success; 6 is an unknown session, 29 an expired system and 1401 a request
        /// that needs force; any other code is an error whose text is the server's message, else
        /// the NetworkStatuses text. The inner response is returned even on error.
        /// </summary>
        private string GetResponseFrom(string answer)
        {
            try
            {
                // Throws when the answer is not a JSON object, e.g. an array or plain text; the
                // catch below maps that to "Parse error".
                var reply = new ParserResponse().Pars<ServerResponseData>(answer);

                // Status 0 leaves the Success set by GetAnswer untouched.
                if (reply.Status != 0)
                {
                    _reply.Status = reply.Status switch
                    {
                        UnauthorizedStatusCode => Statuses.NetOperation.ConnectionError,
                        SystemHasExpired => Statuses.NetOperation.Expired,
                        NeedAdditionalForce => Statuses.NetOperation.NeedAdditionalForce,
                        _ => Statuses.NetOperation.Error
                    };
                    // E.g. status 1 keeps the server's message as is, even if null; status 6
                    // ignores the server's text; status 20 without a message becomes "Please
                    // change password" unless NetworkStatuses has its own text.
                    _reply.ErrorMessage = reply.Status switch
                    {
                        UserMessageStatusCode or NeedAdditionalForce => reply.ErrorMessage,
                        UnauthorizedStatusCode => ObtainErrorMessage(reply.Status),
                        _ => string.IsNullOrEmpty(reply.ErrorMessage) ? ObtainErrorMessage(reply.Status) : reply.ErrorMessage
                    };
                }

                // The inner response comes back even when the status is an error, so callers check
                // Status before parsing Data.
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

        private string ObtainErrorMessage(int statusCode)
        {
            // An entry for the code wins over the built-in texts below; an empty entry is ignored.
            if (NetworkStatuses != null && NetworkStatuses.TryGetValue(statusCode, out var message) && !string.IsNullOrEmpty(message))
            {
                return message;
            }

            return statusCode switch
            {
                NoAvailableToUpdate => "No available to update",
                NeedChangePassword => "Please change password",
                _ => $"Error with code {statusCode}"
            };
        }

        private void ChangeValueByKey(string value, string key)
        {
            // An empty value leaves the body unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Body must hold a JSON object; the key is replaced where it stands or added at the
            // end, and the object is written back compactly.
            var json = JObject.Parse(Encoding.UTF8.GetString(Body));
            json[key] = value;
            Body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
        }

        /// <summary>
        /// With pinning on, a server is trusted only with a valid chain that holds a certificate
        /// whose SHA-256 fingerprint (hex) is one of PinnedCertificates.
        /// </summary>
        private bool IsPinnedCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any TLS policy error rejects the server before the pins are checked.
            if (sslPolicyErrors != SslPolicyErrors.None || certificate == null)
            {
                return false;
            }

            // With pinning on and no pins configured, no certificate matches, so every server is
            // rejected.
            var pins = _certificatesSettings.PinnedCertificates ?? Array.Empty<string>();
            var certificates = new List<X509Certificate> { certificate };
            // Every certificate in the chain is checked as well as the server's own, so a pin on
            // an intermediate or root also matches.
            certificates.AddRange(chain?.ChainElements.Select(element => element.Certificate) ?? Enumerable.Empty<X509Certificate>());

            // Convert.ToHexString gives upper-case hex, and the comparison ignores case, so pins
            // may be written in either case.
            return certificates.Any(cert => pins.Contains(
                Convert.ToHexString(SHA256.HashData(cert.GetRawCertData())), StringComparer.OrdinalIgnoreCase));
        }
        #endregion
    }
}
