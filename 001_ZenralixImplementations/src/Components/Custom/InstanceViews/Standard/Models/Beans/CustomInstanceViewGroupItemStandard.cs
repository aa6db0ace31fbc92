/*
 * Builds a group item by writing the given ciId and time straight into the inherited _id and
 * _lastUpdateTime fields, and adds no members of its own.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

// ReSharper disable PrivateFieldCanBeConvertedToLocalVariable
namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;

#nullable enable

[DataContract]
public class CustomInstanceViewGroupItemStandard : CustomInstanceViewGroupItem
{
    public CustomInstanceViewGroupItemStandard(int ciId, long time)
    {
        _id = ciId;
        _lastUpdateTime = time;
    }
}
