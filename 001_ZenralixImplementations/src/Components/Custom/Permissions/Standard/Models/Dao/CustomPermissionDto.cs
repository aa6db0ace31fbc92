/*
 * One CustomPermissionsTable row. PrKey is the auto-increment key, while Id and CoId together
 * identify the permission within its custom object.
 */
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Permissions.Standard.Models.Dao
{
    [Table("CustomPermissionsTable")]
    public class CustomPermissionDto : ICustomResourceDto
    {
        [PrimaryKey]
        [AutoIncrement]
        [Unique]
        public int PrKey { get; set; }

        public int Id { get; set; }

        public int CoId { get; set; }

        public long Hash { get; set; }

        public string Action { get; set; }

        public string Rule { get; set; }

        public CustomPermissionDto()
        {
        }

        public CustomPermissionDto(CustomPermission data, int coId, long timeOfLastSync)
        {
            Id = data.Id;
            CoId = coId;
            // Hash holds the sync time passed in, not a hash of the data; CustomPermissionStandard
            // reads it back into _hash.
            Hash = timeOfLastSync;
            Action = data.Action;
            Rule = data.Rule;
        }
    }
}
