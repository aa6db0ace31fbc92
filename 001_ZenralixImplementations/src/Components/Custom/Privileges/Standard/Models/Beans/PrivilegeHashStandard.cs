/*
 * Rebuilds a privilege hash bean from a stored hash row by copying its CoId and Hash into the base
 * class fields. The parameterless constructor leaves them unset.
 */
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;

// ReSharper disable VirtualMemberCallInConstructor

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Beans;

[DataContract]
public class PrivilegeHashStandard : PrivilegeHash
{
    public PrivilegeHashStandard()
    {
        // Empty
    }

    public PrivilegeHashStandard(CustomPrivilegeHashDto dto)
    {
        _coId = dto.CoId;
        _hash = dto.Hash;
    }
}
