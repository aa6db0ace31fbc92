/*
 * Maps a response listing records of one co_id, with the co_id nullable so that its absence stays
 * visible.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    [DataContract]
    public class ShowCustomInstancesV2Response
    {
        private const string KeyCoId = "co_id";
        private const string KeyRecords = "records";

        [DataMember(Name = KeyCoId)]
        protected int? _coId;

        [DataMember(Name = KeyRecords)]
        protected IList<CustomInstance> _records;

        public int? CoId
        {
            get => _coId;
            set => _coId = value;
        }

        public IList<CustomInstance> Records
        {
            get => _records;
            set => _records = value;
        }

        public ShowCustomInstancesV2Response()
        {
            // Starts with an empty list so a fresh response can be read before anything is
            // assigned; the setter can still replace it with null.
            _records = new List<CustomInstance>();
        }
    }
}
