/*
 * Builds a request that deletes one attachment by id and names the record it belongs to through
 * embedded_to.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class DeleteAttachment
	{
		private const string KeyId = "id";
		private const string KeyEmbeddedTo = "embedded_to";
		
		[DataMember(Name = KeyId)] 
		protected int _id;

		public int Id
		{
			get => _id;
			set => _id = value;
		}

		/// <summary>
		/// Built anew on each read, so CoId and CiId reach the payload only here, as model and
		/// record_id.
		/// </summary>
		[DataMember(Name = KeyEmbeddedTo)]
		public EmbeddedTo EmbeddedTo => new (CoId, CiId);

        public int CoId { get; set; }

        public int CiId { get; set; }
	}
}
