/*
 * Row type for the SQLite-net calendar table. It holds one day count per CoId and ViewId pair,
 * which the calendar DAO writes by deleting the old row and then inserting a new one.
 */
using SQLite;

namespace Zenralix.Implementations.Components.ApplicationStateResources.Standard.Model.Dao
{
    [Table("ApplicationStateCalendarTable")]
    public class ApplicationStateCalendarDto
    {
        /// <summary>
        /// CoId and ViewId share the index PrKey, which makes one two-column index.
        /// </summary>
        [Indexed(Name = "PrKey", Order = 1)]
        public int CoId { get; set; }

        [Indexed(Name = "PrKey", Order = 2)]
        public int ViewId { get; set; }

        public int ViewDays { get; set; }

        public ApplicationStateCalendarDto()
        {
        }

        public ApplicationStateCalendarDto(int coId, int viewId, int days)
        {
            CoId = coId;
            ViewId = viewId;
            ViewDays = days;
        }
    }
}
