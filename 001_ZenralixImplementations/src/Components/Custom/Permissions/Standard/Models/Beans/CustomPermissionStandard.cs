/*
 * Rebuilds a CustomPermission from a stored CustomPermissionDto. It copies Id, Hash, Action and
 * Rule into the inherited fields and keeps the owning custom object id in its own CoId property.
 * _hash therefore receives the sync time that the DTO stored in its Hash column.
 */
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Permissions.Standard.Models.Beans
{
    [DataContract]
    public class CustomPermissionStandard : CustomPermission
    {
        public int CoId { get; set; }

        public CustomPermissionStandard()
        {
        }

        public CustomPermissionStandard(CustomPermissionDto dto)
        {
            _id = dto.Id;
            CoId = dto.CoId;
            _hash = dto.Hash;
            _action = dto.Action;
            _rule = dto.Rule;
        }
    }
}
