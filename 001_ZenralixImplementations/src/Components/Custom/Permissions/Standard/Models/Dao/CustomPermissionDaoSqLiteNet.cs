/*
 * Plugs permissions into the generic CustomResourceDaoSqLiteNet by providing the four SQL
 * statements for CustomPermissionsTable and the two factories that convert between
 * CustomPermission and CustomPermissionDto. Lookups and deletes are scoped by the owning custom
 * object id (CoId), alone or together with the permission Id. The same permission Id can therefore
 * be stored for different custom objects.
 */
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.Permissions.Standard.Models.Dao
{
    public class CustomPermissionDaoSqLiteNet :
        CustomResourceDaoSqLiteNet<CustomPermission, CustomPermissionDto>,
        ICustomPermissionDao
    {
        private const string TableName = "CustomPermissionsTable";

        /// <summary>
        /// IS matches NULL to NULL as well as equal values, unlike =.
        /// </summary>
        private const string SqlRequestForPermissionByIdCoId =
            $"SELECT * FROM {TableName} WHERE Id IS ? AND CoId IS ?";

        private const string SqlRequestForPermissionsByCoId =
            $"SELECT * FROM {TableName} WHERE CoId IS ?";

        private const string SqlRequestForDeletePermissionByIdCoId =
            $"DELETE FROM {TableName} WHERE Id IS ? AND CoId IS ?";

        private const string SqlRequestForDeletePermissionsByCoId =
            $"DELETE FROM {TableName} WHERE CoId IS ?";

        public override string SqlRequestForResourceByIdCoId =>
            SqlRequestForPermissionByIdCoId;

        public override string SqlRequestForResourcesByCoId =>
            SqlRequestForPermissionsByCoId;

        public override string SqlRequestForDeleteResourcesByIdCoId =>
            SqlRequestForDeletePermissionByIdCoId;

        public override string SqlRequestForDeleteResourcesByCoId =>
            SqlRequestForDeletePermissionsByCoId;

        public CustomPermissionDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
        {
        }

        public override CustomPermission CreateResource(CustomPermissionDto dto) =>
            new CustomPermissionStandard(dto);

        /// <summary>
        /// The DTO takes coId from this argument rather than from data, and stores timeOfLastSync
        /// in its Hash column.
        /// </summary>
        public override CustomPermissionDto CreateDto(CustomPermission data, int coId, long timeOfLastSync) =>
            new CustomPermissionDto(data, coId, timeOfLastSync);
    }
}
