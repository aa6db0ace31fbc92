/*
 * One alias-value pair of a parameter's data, both kept as strings, with a translated flag that
 * stays false when its key is absent.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <example>
    ///	{
    ///		"alias": "resolution_export_dinamic",
    ///		"value": "true"
    ///	}
    /// </example>
    [DataContract]
    public class DynamicParamDataAttribute
	{
		[DataMember(Name = "alias")]
		public string Alias { get; set; }

		[DataMember(Name = "value")]
		public string Value { get; set; }

		[DataMember(Name = "translated")]
		public bool Translated { get; set; }
	}
}
