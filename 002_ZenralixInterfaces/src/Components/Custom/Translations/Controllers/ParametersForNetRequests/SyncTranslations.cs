/*
 * Request parameters carrying one long value serialized under "co_id". The public CoId property
 * reads and writes the protected field directly, with no validation.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Translations.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class SyncTranslations
    {
        /// <summary>
        /// Id Справочника
        /// </summary>
        private const string KeyCoId = "co_id";

        /// <summary>
        /// Id Справочника
        /// </summary>
        [DataMember(Name = KeyCoId)]
        protected long _coId;

        public long CoId { get => _coId; set => _coId = value; }
    }
}
