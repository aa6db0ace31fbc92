using Zenralix.Interfaces.Components.ApplicationStateResources.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.ApplicationStateResources.Standard.Model.Dao
{
    /// <summary>
    /// The application state custom view SQLite.Net dao.
    /// </summary>
    public class ApplicationStateCustomViewDaoSqLiteNet : IApplicationStateCustomViewDao
    {
        /// <summary>
        /// The db manager.
        /// </summary>
        private readonly IDbManager _dbManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStateCustomViewDaoSqLiteNet"/> class.
        /// </summary>
        /// <param name="dbManager">The db manager.</param>
        public ApplicationStateCustomViewDaoSqLiteNet(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        /// <summary>
        /// The clear last active view table.
        /// </summary>
        public void ClearLastActiveViewTable()
        {
            _dbManager.ClearTable<ApplicationStateCustomViewDto>();
        }

        /// <summary>
        /// The get last active view for <see cref="GetLastActiveView"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <returns>The <see cref="int"/>.</returns>
        public int GetLastActiveView(int coId)
        {
            // Get looks the row up by primary key, so the key of the custom view dto has to be the
            // object id.
            ApplicationStateCustomViewDto customViewActiveDto = _dbManager.Get<ApplicationStateCustomViewDto>(coId);
            // -1 means no view has been stored for this object.
            return customViewActiveDto?.ViewId ?? -1; // if customView has not been inserted.
        }

        /// <summary>
        /// The update last active view for <see cref="UpdateLastActiveView"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <param name="viewId">The view id.</param>
        public void UpdateLastActiveView(int coId, int viewId)
        {
            // Update is a plain insert with no delete before it, so each object id has to hold at
            // most one row.
            _dbManager.Insert(new ApplicationStateCustomViewDto(coId, viewId));
        }
    }
}
