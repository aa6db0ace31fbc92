/*
 * Rebuilds a privilege bean from a stored row by parsing the row's JSON text back into a
 * PrivilegeType. The parameterless constructor leaves the fields at their defaults.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;

// ReSharper disable VirtualMemberCallInConstructor

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Beans;

[DataContract]
public class CustomPrivilegeStandard : CustomPrivilege
{
    public CustomPrivilegeStandard()
    {
        // Empty
    }

    public CustomPrivilegeStandard(CustomPrivilegeDto dto)
    {
        _coId = dto.CoId;
        // Reverses the JSON that CustomPrivilegeDto writes; the `!` only silences the nullable
        // warning.
        _privilege = JsonConvert.DeserializeObject<PrivilegeType>(dto.Privilege)!;
    }
}
