/*
 * Maps an update response made of a count and the full CustomInstance records under records,
 * through plain settable properties.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	public class CustomInstancesUpdateV2
	{
		private const string KeyCount = "count";
		private const string KeyRecords = "records";

		[DataMember(Name = KeyCount)]
		public int Count { get; set; }

		[DataMember(Name = KeyRecords)]
		public CustomInstance[] Records { get; set; }
	}
}
