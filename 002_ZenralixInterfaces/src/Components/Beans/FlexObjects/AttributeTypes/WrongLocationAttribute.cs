/*
 * Pairs an untyped location with the reason text given for a wrong location, serialized under the
 * same two keys that MediaAttribute uses.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects.AttributeTypes;

[DataContract]
public class WrongLocationAttribute
{
    [DataMember(Name = "location")]
    private object _location;

    [DataMember(Name = "wrong_location_reason")]
    private string _wrongLocationReason;

    public object Location { get => _location; set => _location = value; }

    public string WrongLocationReason { get => _wrongLocationReason; set => _wrongLocationReason = value; }
}
