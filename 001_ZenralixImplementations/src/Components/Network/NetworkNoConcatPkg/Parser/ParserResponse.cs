using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser
{
    /// <summary>
    /// Reads the server envelope {"status", "request_id", "response", "message"}. The response can
    /// be any JSON value, so it is kept as JSON text (a string value as its text) for the parser
    /// of the request. A body that is not a JSON object throws.
    /// </summary>
    public class ParserResponse
    {
        public T Pars<T>(string json) where T : class, new()
        {
            var envelope = JObject.Parse(json);
            var model = new T();

            if (model is ServerResponseData data)
            {
                data.Status = envelope.Value<int?>("status") ?? 0;
                data.RequestId = envelope.Value<long?>("request_id") ?? 0;
                data.ErrorMessage = envelope.Value<string>("message");

                var response = envelope["response"];
                data.Response = response == null || response.Type == JTokenType.Null
                    ? null
                    : response.Type == JTokenType.String
                        ? (string)response
                        : response.ToString(Formatting.None);
            }

            return model;
        }
    }
}
