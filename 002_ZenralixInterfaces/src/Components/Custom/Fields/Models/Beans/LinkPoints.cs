/*
 * Describes a link between two points, A and B. Each point is identified by a co id and alias plus
 * a field id and alias. The protected setters mean values come from deserialization or from
 * subclasses.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans
{
	[DataContract]
	public class LinkPoints
	{
		[DataMember(Name = "point_a_co_id")]
		public int PointACoId { get; protected set; }
		[DataMember(Name = "point_a_co_alias")]
		public string PointACoAlias { get; protected set; }
		[DataMember(Name = "point_a_field_id")]
		public int PointAFieldId { get; protected set; }
		[DataMember(Name = "point_a_field_alias")]
		public string PointAFieldAlias { get; protected set; }
		/// <summary>
		/// The point B members mirror point A's, key for key.
		/// </summary>
		[DataMember(Name = "point_b_co_id")]
		public int PointBCoId { get; protected set; }
		[DataMember(Name = "point_b_co_alias")]
		public string PointBCoAlias { get; protected set; }
		[DataMember(Name = "point_b_field_id")]
		public int PointBFieldId { get; protected set; }
		[DataMember(Name = "point_b_field_alias")]
		public string PointBFieldAlias { get; protected set; }
	}
}
