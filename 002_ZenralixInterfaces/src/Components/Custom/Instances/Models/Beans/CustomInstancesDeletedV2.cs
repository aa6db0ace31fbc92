/*
 * Maps a response reporting deletions: an integer under count and an array of integers under
 * records, both plain settable properties.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
	public class CustomInstancesDeletedV2
	{
		private const string KeyCount = "count";
		private const string KeyRecords = "records";

		[DataMember(Name = KeyCount)]
		public int Count { get; set; }

		[DataMember(Name = KeyRecords)]
		public int[] Records { get; set; }
	}
}
