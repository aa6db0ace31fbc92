using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.UIRules.Standard.Models.Beans;

/// <summary>
/// A UI rule rebuilt from its stored row.
/// </summary>
[DataContract]
public class CustomUiRuleStandard : CustomUIRule
{
    /// <summary>
    /// The class is a [DataContract] and this property has no [DataMember], so contract-based
    /// serializers leave it out.
    /// </summary>
    public int CoId { get; set; }

    public CustomUiRuleStandard()
    {
    }

    public CustomUiRuleStandard(CustomUiRuleDto dto)
    {
        _id = dto.Id;
        CoId = dto.CoId;
        _hash = dto.Hash;
        _name = dto.Name;
        _event = dto.Event;
        _script = dto.Script;
    }
}
