using Zenralix.Interfaces.Components.ApplicationStateResources.Dao;
using Zenralix.Interfaces.Components.DbManager;
using System.Collections.Generic;

namespace Zenralix.Implementations.Components.ApplicationStateResources.Standard.Model.Dao
{
    /// <summary>
    /// The application state calendar SQLite.Net dao.
    /// </summary>
    public class ApplicationStateCalendarDaoSqLiteNet : IApplicationStateCalendarDao
    {
        /// <summary>
        /// The table name.
        /// </summary>
        private const string TableName = "ApplicationStateCalendarTable";

        /// <summary>
        /// The sql request for DTO by co id view id.
        /// </summary>
        private const string SqlRequestForDtoByCoIdViewId = "SELECT * FROM " + TableName + " WHERE CoId IS ? AND ViewId IS ?";

        /// <summary>
        /// The sql request for delete DTO by co id view id.
        /// </summary>
        private const string SqlRequestForDeleteDtoByCoIdViewId = "DELETE FROM " + TableName + " WHERE CoId IS ? AND ViewId IS ?";

        /// <summary>
        /// The db manager.
        /// </summary>
        private readonly IDbManager _dbManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStateCalendarDaoSqLiteNet"/> class.
        /// </summary>
        /// <param name="dbManager">The db manager.</param>
        public ApplicationStateCalendarDaoSqLiteNet(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        /// <summary>
        /// The clear last calendar view days table.
        /// </summary>
        public void ClearLastCalendarViewDaysTable()
        {
            _dbManager.ClearTable<ApplicationStateCalendarDto>();
        }

        /// <summary>
        /// The get last calendar view days for <see cref="GetLastCalendarViewDays"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <param name="viewId">The view id.</param>
        /// <returns>The <see cref="int"/>.</returns>
        public int GetLastCalendarViewDays(int coId, int viewId)
        {
            IList<ApplicationStateCalendarDto> listDto = _dbManager.Query<ApplicationStateCalendarDto>(SqlRequestForDtoByCoIdViewId, coId, viewId);
            // A default of 1 day applies when no row exists for the pair; if there are several
            // rows, the first one is taken.
            return listDto.Count > 0 ? listDto[0].ViewDays : 1; // if nothing is saved in calendar days.
        }

        /// <summary>
        /// The update last calendar view days for <see cref="UpdateLastCalendarViewDays"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <param name="viewId">The view id.</param>
        /// <param name="days">The days.</param>
        public void UpdateLastCalendarViewDays(int coId, int viewId, int days)
        {
            // The delete runs through Query because it returns no rows; removing first keeps one
            // row per object and view pair, as the index below is not unique.
            _dbManager.Query<ApplicationStateCalendarDto>(SqlRequestForDeleteDtoByCoIdViewId, coId, viewId);
            // The delete and the insert are separate calls, so a failed insert leaves no row and
            // the next read returns the default of 1.
            _dbManager.Insert(new ApplicationStateCalendarDto(coId, viewId, days));
        }
    }
}
