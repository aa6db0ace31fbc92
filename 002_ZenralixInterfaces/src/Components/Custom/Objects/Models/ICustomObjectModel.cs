/*
 * Writable custom object model. It adds setting objects, clearing all of them or only the listed
 * ids, and status updates to the read-only lookups it extends.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models
{
    public interface ICustomObjectModel : ICustomObjectModelReadOnly
    {
        void SetCustomObjects(IList<CustomObject> customObjects);
        void SetCustomObject(CustomObject customObject);
        
        void ClearLocalCustomObjects();
        void ClearLocalCustomObjects(IList<int> ids);
        void UpdateStatus(int id, CustomObjectStatuses status);
    }
}
