/*
 * Rule for drawing points: an object-model pair, a filter, a legend name, two colours, an icon
 * name, and flags for legend state, flashing, attachments and default. As in the link and segment
 * rules, each auto-property has its own DataMember key and a protected setter, so deserialization
 * sets the values and other code only reads them.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Common.Beans;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
  [DataContract]
  public class CustomPointRule
  {
    #region Members UseField JsonSerialize

    [DataMember(Name = "co_model")]
    public CoIdAliasPair CoModel { get; protected set; }

    [DataMember(Name = "filter")]
    public string Filter { get; protected set; }

    [DataMember(Name = "name_on_legend")]
    public string NameOnLegend { get; protected set; }

    [DataMember(Name = "color")]
    public string Color { get; protected set; }

    [DataMember(Name = "color_for_non_associated")]
    public string ColorForNonAssociated { get; protected set; }

    [DataMember(Name = "point_icon")]
    public string PointIcon { get; protected set; }

    [DataMember(Name = "unchecked_on_legend")]
    public bool UncheckedOnLegend { get; protected set; }

    [DataMember(Name = "flashing")]
    public bool Flashing { get; protected set; }

    [DataMember(Name = "attachments_flag")]
    public bool AttachmentsFlag { get; protected set; }

    /// <summary>
    /// The JSON key "default" maps to IsDefault; if it is never assigned, it stays false.
    /// </summary>
    [DataMember(Name = "default")]
    public bool IsDefault { get; protected set; }

    #endregion
  }
}
