/*
 * Carries a list of object ids under the "ids" key. Unlike most types here, its property has a
 * working setter, so code can assign the list directly.
 */
using System.Runtime.Serialization;
namespace Zenralix.Interfaces.Components.Custom.Objects.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class SyncSpecifiedObjects
    {
        public const string KeyIds = "ids";

        [DataMember(Name = KeyIds)]
        protected IList<int> _coIds;

        /// <summary>
        /// Id CustomObject
        /// </summary>
        public IList<int> CoIds
        {
            get
            {
                return _coIds;
            }
            set
            {
                _coIds = value;
            }
        }
    }
}
