/*
 * Rule for drawing segments. It has the same model pair, filter, legend and default fields as the
 * link rule, but a single colour in place of a colour for non-associated items. Deserialization
 * fills the properties through their protected setters.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Common.Beans;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class CustomSegmentRule
  {
    #region Members UseField JsonSerialize

    [DataMember(Name = "co_model")]
    public CoIdAliasPair CoModel { get; protected set; }

    [DataMember(Name = "filter")]
    public string Filter { get; protected set; }

    [DataMember(Name = "name_on_legend")]
    public string NameOnLegend { get; protected set; }

    /// <summary>
    /// Kept as a raw string; nothing here checks its value.
    /// </summary>
    [DataMember(Name = "link_type")]
    public string LinkType { get; protected set; }

    [DataMember(Name = "unchecked_on_legend")]
    public bool UncheckedOnLegend { get; protected set; }

    [DataMember(Name = "color")]
    public string Color { get; protected set; }

    [DataMember(Name = "default")]
    public bool IsDefault { get; protected set; }

    #endregion
  }
}
