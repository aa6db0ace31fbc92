/*
 * One reference target as read from JSON. The data-member names map snake_case keys onto the
 * properties, and the "filter" key feeds Qualifier. CustomFieldGlobalReferenceStandard
 * deserializes its References list into this type.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldReferenceDataStandard : ICustomFieldReferenceData
{
[DataMember(Name = "co_id")]
public int ReferenceCoId { get; set; }

[DataMember(Name = "view_id")]
public int ReferenceViewId { get; set; }

[DataMember(Name = "display_format")]
public string DisplayFormat { get; set; }

[DataMember(Name = "filter")]
public string Qualifier { get; set; }
}
