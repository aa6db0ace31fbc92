using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams
{
    /// <summary>
    /// Builds requests of the JSON API: one POST address for every command, and a body that is one
    /// compact JSON object with "cmd" and every parameter as a top-level key, e.g.
    /// {"cmd":"users/login","params":{...},"time":"...","request_id":"...","gps":{...}}.
    /// </summary>
    public class RequestParamsBuilderJsonApi : IRequestParamsBuilder
    {
        private const string KeyCmd = "cmd";

        private readonly JObject _params = new JObject();
        private string _httpCommand;

        /// <summary>
        /// The body is made by Build from the command and the parameters; bytes set here are not
        /// sent.
        /// </summary>
        public byte[] TransmitData { private get; set; }

        public string HttpCommand
        {
            set => _httpCommand = value;
        }

        public string Method { private get; set; }

        public IParser Parser { private get; set; }

        public RequestPriority Priority { private get; set; }

        public string RequestId { get; set; }

        public IRequestParamsBuilder Create()
        {
            return new RequestParamsBuilderJsonApi();
        }

        public void AddHttpParams(string name, string value)
        {
            _params[name] = value;
        }

        /// <summary>
        /// Beans are written with their DataMember names; null values stay in the body as null.
        /// </summary>
        public void AddHttpParams(string name, object value)
        {
            _params[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public IRequestParams Build()
        {
            var body = new JObject { [KeyCmd] = _httpCommand };
            body.Merge(_params);

            return new RequestParams(
                Encoding.UTF8.GetBytes(body.ToString(Formatting.None)),
                string.Empty,
                Method,
                Parser,
                Priority,
                RequestId);
        }
    }

    /// <summary>
    /// A built JSON API request. The command travels in the body, so nothing is added to the
    /// address.
    /// </summary>
    public class RequestParams : IRequestParams
    {
        public RequestParams(byte[] transmitData, string httpCommandWithParams, string method, IParser parser,
            RequestPriority priority, string requestId)
        {
            TransmitData = transmitData;
            HttpCommandWithParams = httpCommandWithParams;
            Method = method;
            Parser = parser;
            Priority = priority;
            RequestId = requestId;
        }

        public byte[] TransmitData { get; }

        public string HttpCommandWithParams { get; }

        public string Method { get; }

        public IParser Parser { get; }

        public RequestPriority Priority { get; }

        public string RequestId { get; }
    }
}
