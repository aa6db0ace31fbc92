/*
 * Rule for showing links tied to an object model, with the co_model pair, a filter, a legend name,
 * a link type, a colour for non-associated items and legend and default flags. Each auto-property
 * carries its own DataMember key, so the serializer fills it through the protected setter, while
 * outside code can only read it.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Common.Beans;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class CustomLinkRule
  {
    #region Members UseField JsonSerialize

    [DataMember(Name = "co_model")]
    public CoIdAliasPair CoModel { get; protected set; }

    [DataMember(Name = "filter")]
    public string Filter { get; protected set; }

    [DataMember(Name = "name_on_legend")]
    public string NameOnLegend { get; protected set; }

    [DataMember(Name = "link_type")]
    public string LinkType { get; protected set; }

    [DataMember(Name = "unchecked_on_legend")]
    public bool UncheckedOnLegend { get; protected set; }

    [DataMember(Name = "color_for_non_associated")]
    public string ColorForNonAssociated { get; protected set; }

    /// <summary>
    /// The JSON key is "default"; the property is named IsDefault.
    /// </summary>
    [DataMember(Name = "default")]
    public bool IsDefault { get; protected set; }

    #endregion
  }
}
