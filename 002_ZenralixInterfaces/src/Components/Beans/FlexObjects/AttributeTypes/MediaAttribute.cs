/*
 * Serializable description of a media item: a name, a location of any shape, a time string, a
 * reason given for a wrong location, and a type string.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects.AttributeTypes;

[DataContract]
public class MediaAttribute
{
    [DataMember(Name = "name")]
    private string _name;

    [DataMember(Name = "location")]
    private object _location;

    [DataMember(Name = "time")]
    private string _time;

    [DataMember(Name = "wrong_location_reason")]
    private string _wrongLocationReason;

    [DataMember(Name = "type")]
    private string _type;

    public string Name { get => _name; set => _name = value; }

    public object Location { get => _location; set => _location = value; }

    public string Time { get => _time; set => _time = value; }

    public string WrongLocationReason { get => _wrongLocationReason; set => _wrongLocationReason = value; }

    public string Type { get => _type; set => _type = value; }

    /// <summary>
    /// All fields start null except the type, which is set to "MADE" for every instance created
    /// with new; a payload that includes the type key replaces it.
    /// </summary>
    public MediaAttribute()
    {
        _type = "MADE";
    }
}
