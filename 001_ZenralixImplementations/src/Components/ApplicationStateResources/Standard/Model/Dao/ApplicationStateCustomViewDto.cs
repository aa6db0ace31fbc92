using SQLite;

namespace Zenralix.Implementations.Components.ApplicationStateResources.Standard.Model.Dao
{
    [Table("ApplicationStateCustomViewTable")]
    public class ApplicationStateCustomViewDto
    {
        /// <summary>
        /// The object id is the primary key, so the dao finds the row with Get(coId) and a second
        /// insert for the same object replaces the first.
        /// </summary>
        [PrimaryKey]
        public int CoId { get; set; }

        public int ViewId { get; set; }

        /// <summary>
        /// SQLite-net needs the parameterless constructor to build rows from query results.
        /// </summary>
        public ApplicationStateCustomViewDto()
        {
        }

        public ApplicationStateCustomViewDto(int coId, int viewId)
        {
            CoId = coId;
            ViewId = viewId;
        }
    }
}
