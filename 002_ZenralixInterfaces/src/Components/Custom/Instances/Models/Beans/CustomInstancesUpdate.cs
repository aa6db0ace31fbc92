/*
 * Reads an update summary of co_id, time and count into nullable fields, so an absent key stays
 * null inside while the getters report it as 0. The protected setters throw, leaving the fields to
 * be filled by the serializer.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class CustomInstancesUpdate
    {
		private const string KeyCoId = "co_id";
		private const string KeyTime = "time";
		private const string KeyCount = "count";

		[DataMember(Name = KeyCoId)]
		protected int? _coId;

		[DataMember(Name = KeyTime)]
		protected long? _time;

        [DataMember(Name = KeyCount)]
        protected int? _count;

		/// <summary>
		/// Not a data member, so it stays at its default value unless derived code assigns the
		/// protected field.
		/// </summary>
		protected CustomInstancesUpdateStatuses _status;
		
        public int CoId
        {
	        get => _coId ?? 0;
	        protected set => throw new System.InvalidOperationException(); 
		}

		public long Time
        {
	        get => _time ?? 0;
	        protected set => throw new System.InvalidOperationException(); 
		}

        public int Count
        {
            get => _count ?? 0;
            protected set => throw new System.InvalidOperationException();
        }

        public CustomInstancesUpdateStatuses Status
        {
	        get => _status;
	        protected set => throw new System.InvalidOperationException();
		}
    }
}
