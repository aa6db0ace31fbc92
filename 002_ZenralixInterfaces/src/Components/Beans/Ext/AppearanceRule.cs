/*
 * Data contract for one appearance rule: the field it targets, the action to apply, an optional
 * value and a background colour, serialized under the short keys declared as constants below.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.Ext;

[DataContract]
public class AppearanceRule
{
    [DataMember(Name = KeyField)]
    public object field { get; set; }
    [DataMember(Name = KeyAction)]
    public AppearanceAction action { get; set; } // скрытие/зануление
    [DataMember(Name = KeyValue)]
    public string value { get; set; }
    
    [DataMember(Name = KeyBgColor)]
    public string backgroundColor { get; set; }
    
    public const string KeyField = "field";
    public const string KeyAction = "action";
    public const string KeyValue = "value";
    public const string KeyBgColor = "backgroundColor";
}
