/*
 * Holds the body of a request that deletes a record: its co_id and ci_id, the parent co_id and
 * ci_id, and a date string. Each is serialized from a private field under its constant key, and
 * unlike the create request no parent field id is sent.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class DeleteInstance
	{
		private const string KeyCoId = "co_id";
        private const string KeyCiId = "ci_id";
        private const string KeyDate = "date";

        private const string KeyParentCoId = "parent_co_id";
        private const string KeyParentCiId = "parent_ci_id";

        [DataMember(Name = KeyCoId)]
		private int _coId;

        [DataMember(Name = KeyCiId)]
        private int _ciId;

        [DataMember(Name = KeyParentCoId)]
        private int _parentCoId;

        [DataMember(Name = KeyParentCiId)]
        private int _parentCiId;

        /// <summary>
        /// Kept as a string, so the caller must produce whatever format the receiver expects before
        /// assigning it.
        /// </summary>
        [DataMember(Name = KeyDate)]
        private string _date;
		
		public int CoId
		{
			get => _coId;
			set => _coId = value;
		}

        public int CiId
        {
            get => _ciId;
            set => _ciId = value;
        }

        public int ParentCoId
        {
            get => _parentCoId;
            set => _parentCoId = value;
        }

        public int ParentCiId
        {
            get => _parentCiId;
            set => _parentCiId = value;
        }

        public string Date
        {
            get => _date;
            set => _date = value;
        }
	}
}
