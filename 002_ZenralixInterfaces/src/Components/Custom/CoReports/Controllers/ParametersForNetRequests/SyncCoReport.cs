/*
 * Request parameters for syncing a report, serialized under the keys alias, hash and filter. All
 * three properties can be set freely and stay null unless assigned.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.CoReports.Controllers.ParametersForNetRequests
{
	[DataContract]
	public class SyncCoReport
	{
		#region Constants

		const string KeyAlias = "alias";
		const string KeyHash = "hash";
		const string KeyFilter = "filter";

		#endregion

		#region Properties

		[DataMember(Name = KeyAlias)]
		public string Alias { get; set; }

		[DataMember(Name = KeyHash)]
		public string Hash { get; set; }

		[DataMember(Name = KeyFilter)]
		public string Filter { get; set; }

		#endregion
	}
}
