using System;
using System.Text;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser
{
    /// <summary>
    /// Parser for replies whose classes describe their keys with DataContract/DataMember (or
    /// JsonProperty) attributes.
    /// </summary>
    public class ParserGeneral : IParser
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ParserGeneral>();

        public T Pars<T>(byte[] jsonByteArray) where T : class, new()
        {
            // The reply is taken as UTF-8. A null array throws here, outside the try, so that
            // error is not logged.
            var jsonString = Encoding.UTF8.GetString(jsonByteArray);

            try
            {
                // Even with the new() constraint, the JSON "null" deserializes to null and is
                // returned as such.
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (Exception e)
            {
                Logger.Error($"Parse {typeof(T).Name} error: {e.Message} {e.StackTrace}", e);
                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
