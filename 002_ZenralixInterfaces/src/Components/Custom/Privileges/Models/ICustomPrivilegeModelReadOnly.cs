/*
 * Read-only privilege lookups: the full list, one entry by coId, and the stored PrivilegeHash
 * list.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Models
{
    public interface ICustomPrivilegeModelReadOnly
    {
        IList<CustomPrivilege> GetCustomPrivileges();
        CustomPrivilege GetCustomPrivilegeBy(int coId);

        IList<PrivilegeHash> GetCustomPrivilegeHashes();
    }
}
