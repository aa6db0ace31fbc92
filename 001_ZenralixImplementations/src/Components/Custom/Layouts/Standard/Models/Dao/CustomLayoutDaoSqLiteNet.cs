/*
 * Stores layouts in a SQLite.NET table through the generic resource DAO. The two factory overrides
 * convert between CustomLayout beans and CustomLayoutDto rows. The four SQL strings give the base
 * class its lookup and delete queries, each scoped by CoId and, for single items, also by Id.
 * TableName must match the [Table] attribute on CustomLayoutDto, or these queries target a
 * different table from the one the rows are mapped to.
 */
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Layouts.Standard.Models.Dao
{
    public class CustomLayoutDaoSqLiteNet : CustomResourceDaoSqLiteNet<
            /* Custom resource model type                */ CustomLayout,
            /* Custom resource DTO transfer object class */ CustomLayoutDto>,
                                                     ICustomLayoutDao
    {
        /*****************************************************
        * CUSTOM LAYOUT SQLite.NET based database storage implementation.
        */

        private const string TableName = "CustomLayoutsTable";


        public CustomLayoutDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
        {
        }

        /// <summary>
        /// Rebuilds a bean from a row; the JSON columns are parsed inside the CustomLayoutStandard
        /// constructor.
        /// </summary>
        public override CustomLayout CreateResource(CustomLayoutDto dto)
            => new CustomLayoutStandard(dto);

        /// <summary>
        /// The row's Hash column receives timeOfLastSync rather than a value computed from the
        /// layout.
        /// </summary>
        public override CustomLayoutDto CreateDto(CustomLayout data, int coId, long timeOfLastSync)
            => new CustomLayoutDto(data, coId, timeOfLastSync);

        #region SQL Requests

        /// <summary>
        /// Parameters bind in order, Id first and then CoId. IS also matches two NULLs, but with
        /// these integer columns it acts as equality.
        /// </summary>
        private const string SqlRequestForLayoutByIdCoId =
            $"SELECT * FROM {TableName} WHERE Id IS ? AND CoId IS ?";

        public override string SqlRequestForResourceByIdCoId => SqlRequestForLayoutByIdCoId;

        private const string SqlRequestForLayoutsByCoId =
            $"SELECT * FROM {TableName} WHERE CoId IS ?";

        public override string SqlRequestForResourcesByCoId => SqlRequestForLayoutsByCoId;

        /// <summary>
        /// Removes one layout of one CoId; the statement further down removes every layout of that
        /// CoId.
        /// </summary>
        private const string SqlRequestForDeleteLayoutByIdCoId =
            $"DELETE FROM {TableName} WHERE Id IS ? AND CoId IS ?";

        public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteLayoutByIdCoId;

        private const string SqlRequestForDeleteLayoutsByCoId =
            $"DELETE FROM {TableName} WHERE CoId IS ?";

        public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteLayoutsByCoId;

        #endregion SQL Requests
    }
}
