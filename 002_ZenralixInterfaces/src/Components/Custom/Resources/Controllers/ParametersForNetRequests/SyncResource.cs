using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Resources.Controllers.ParametersForNetRequests
{
    /// <summary>
    /// Query data for synchronize the content.
    /// </summary>
    [DataContract]
    public class SyncResource
    {
        /// <summary>
        /// Sent as "co_id"; changing the string changes the request payload the server receives.
        /// </summary>
        private const string KeyCoId = "co_id";

        [DataMember(Name = KeyCoId)]
        protected long _coId;

        /// <summary>
        /// Id CustomObject
        /// </summary>
        public long CoId
        {
            get
            {
                return _coId;
            }
            set
            {
                _coId = value;
            }
        }
    }
}
