/*
 * One dynamic parameter value sent in a request; only id, alias and value are serialized, while
 * Type and VisibleValue stay in memory.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	[DataContract]
    public class RequestDynamicParam
    {
        [DataMember(Name = "id")]
        public int? Id { get; set; }
        [DataMember(Name = "alias")]
		public string Alias{ get; set; }
        [DataMember(Name = "value")]
		public object Value { get; set; }

        public CustomFieldType Type { get; set; }
		public string VisibleValue { get; set; }
	}
}
