/*
 * Holds a named group of view items. The constructor writes the id (which may be null), name,
 * count and item list into inherited fields unchecked, so count is not derived from the list's
 * length.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
// ReSharper disable SuggestBaseTypeForParameterInConstructor

namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;

[DataContract]
public class CustomInstanceViewGroupStandard : CustomInstanceViewGroup
{
    public CustomInstanceViewGroupStandard(int? id, string name, int count, IList<CustomInstanceViewGroupItem> listCustomInstance)
    {
        _id = id;
        _name = name;
        _count = count;
        _listCustomInstance = listCustomInstance;
    }
}
