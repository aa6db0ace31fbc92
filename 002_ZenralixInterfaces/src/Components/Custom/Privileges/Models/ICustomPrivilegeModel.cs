/*
 * Writable privilege model: two setters take the privilege list and the PrivilegeHash list, added
 * to the read-only lookups.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Models
{
    public interface ICustomPrivilegeModel : ICustomPrivilegeModelReadOnly
    {
        void SetCustomPrivileges(IList<CustomPrivilege> privileges);
        void SetCustomPrivilegeHashes(IList<PrivilegeHash> hashes);
    }
}
