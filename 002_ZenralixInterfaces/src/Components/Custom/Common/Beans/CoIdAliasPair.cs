/*
 * Pairs an integer co_id with its co_alias string. The protected setters let only deserialization
 * or subclasses assign them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Common.Beans
{
	[DataContract]
	public class CoIdAliasPair
	{
		#region Properties

		[DataMember(Name = "co_id")]
		public int CoId { get; protected set; }

		[DataMember(Name = "co_alias")]
		public string CoAlias { get; protected set; }

		#endregion
	}
}
