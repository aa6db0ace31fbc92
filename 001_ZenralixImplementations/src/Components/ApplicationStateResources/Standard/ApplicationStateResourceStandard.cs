using Zenralix.Interfaces.Components.ApplicationStateResources;
using Zenralix.Interfaces.Components.ApplicationStateResources.Dao;

namespace Zenralix.Implementations.Components.ApplicationStateResources.Standard
{
    /// <summary>
    /// The application state resource standard.
    /// </summary>
    public class ApplicationStateResourceStandard : IApplicationStateResource
    {
        /// <summary>
        /// Last active view state and calendar state are stored separately, each through its own
        /// dao.
        /// </summary>
        private readonly IApplicationStateCustomViewDao _customViewDao;
        private readonly IApplicationStateCalendarDao _calendarDao;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStateResourceStandard"/> class.
        /// </summary>
        /// <param name="customViewDao">The custom view dao.</param>
        /// <param name="calendarDao">The calendar dao.</param>
        public ApplicationStateResourceStandard(IApplicationStateCustomViewDao customViewDao, IApplicationStateCalendarDao calendarDao)
        {
            _customViewDao = customViewDao;
            _calendarDao = calendarDao;
        }

        /// <summary>
        /// The get last active view for <see cref="GetLastActiveView"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <returns>The <see cref="int"/>.</returns>
        public int GetLastActiveView(int coId)
        {
            // Returns -1 when no view has been stored for the object.
            return _customViewDao.GetLastActiveView(coId);
        }

        /// <summary>
        /// The update last active view for <see cref="UpdateLastActiveView"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <param name="viewId">The view id.</param>
        public void UpdateLastActiveView(int coId, int viewId)
        {
            _customViewDao.UpdateLastActiveView(coId, viewId);
        }

        /// <summary>
        /// The get last calendar view days for <see cref="GetLastCalendarViewDays"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <param name="viewId">The view id.</param>
        /// <returns>The <see cref="int"/>.</returns>
        public int GetLastCalendarViewDays(int coId, int viewId)
        {
            // Returns 1 day when nothing has been stored for this pair.
            return _calendarDao.GetLastCalendarViewDays(coId, viewId);
        }

        /// <summary>
        /// The update last calendar view days for <see cref="UpdateLastCalendarViewDays"/>.
        /// </summary>
        /// <param name="coId">The co id.</param>
        /// <param name="viewId">The view id.</param>
        /// <param name="days">The days.</param>
        public void UpdateLastCalendarViewDays(int coId, int viewId, int days)
        {
            _calendarDao.UpdateLastCalendarViewDays(coId, viewId, days);
        }
    }
}
