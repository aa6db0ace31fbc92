/*
 * Base for objects that own a list of flex attributes and a string id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

[DataContract]
public abstract class FlexObject
{
    private const string KeyAttributes = "attributes";
    public const string KeyId = "id";

    [DataMember(Name = KeyAttributes)]
    protected IList<FlexAttribute> _attributes;

    [DataMember(Name = KeyId)]
    protected string _id;

    public IList<FlexAttribute> Attributes
    {
        // Creates and stores an empty list on first read, so Attributes is never null afterwards.
        get => _attributes ?? (_attributes = new List<FlexAttribute>());
        set => _attributes = value;
    }

    public string Id => _id;

    /// <summary>
    /// Reads the field rather than the property, so no list is created. It is true only when some
    /// attribute's Name equals "video" exactly (case-sensitive), and each Name must be non-null
    /// here.
    /// </summary>
    public bool IsHasVideoAttr => _attributes?.Count > 0 && _attributes.Any(x => x.Name.Equals("video"));
}
