/*
 * Identifies the record an attachment belongs to, sending CoId as model and CiId as record_id.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class EmbeddedTo
	{
		private const string KeyModel = "model";
		private const string KeyRecordId = "record_id";

		public EmbeddedTo(int coId, int ciId)
		{
			CoId = coId;
			CiId = ciId;
		}

		/// <summary>
		/// Leaves both ids at zero until the properties are set.
		/// </summary>
		public EmbeddedTo()
		{
		}

		[DataMember(Name = KeyModel)]
		public int CoId { get; set; }

		[DataMember(Name = KeyRecordId)]
		public int CiId { get; set; }
	}
}
