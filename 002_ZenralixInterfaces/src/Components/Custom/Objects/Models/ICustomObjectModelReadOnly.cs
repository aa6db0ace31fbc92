/*
 * Read-only lookups of custom objects by coId or alias, a presence check by coId, and the list of
 * available objects.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models
{
    public interface ICustomObjectModelReadOnly
    {
        CustomObject GetCustomBy(int coId);
        CustomObject GetCustomBy(string alias);
        bool ContainsCustomObject(int coId);
        IList<CustomObject> GetAvailableCustomObjects();
    }
}
