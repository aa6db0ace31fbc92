/*
 * Defines the SQLite.NET row for a layout. Scalar fields map straight to columns, while sort,
 * filter and the cell list are stored as compact JSON strings. The parameterless constructor lets
 * SQLite.NET create rows when reading, and the other constructor builds a row from a layout bean
 * for a given CoId.
 */
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Layouts.Standard.Models.Dao
{
    [Table("CustomLayoutsTable")]
    public class CustomLayoutDto : ICustomResourceDto
    {
        /// <summary>
        /// Surrogate key assigned by SQLite. The DAO queries identify a layout by Id together with
        /// CoId rather than by this key.
        /// </summary>
        [PrimaryKey, AutoIncrement, Unique]
        public int PrKey { get; set; }
        public int CoId { get; set; }
        public int Id { get; set; }
        public long Hash { get; set; }

        public string ContentSort { get; set; }
        public string FilterCondition { get; set; }
        public bool IsGrouped { get; set; }
        public int GroupBy { get; set; }
        public int GridWidth { get; set; }
        public string ListCell { get; set; }

        public string Name { get; set; }

        public CustomLayoutDto()
        {
        }

        public CustomLayoutDto(CustomLayout data, int coId, long timeOfLastSync)
        {
            Id = data.Id;
            CoId = coId;
            // Hash stores the sync time that the caller passes in.
            Hash = timeOfLastSync;

            // Formatting.None keeps the stored JSON on one line without indentation. A null value
            // is stored as the text "null".
            ContentSort = JsonConvert.SerializeObject(data.ContentSort, Formatting.None);
            FilterCondition = JsonConvert.SerializeObject(data.FilterCondition, Formatting.None);
            IsGrouped = data.IsGrouped;
            GroupBy = data.GroupBy;
            GridWidth = data.GridWidth;
            ListCell = JsonConvert.SerializeObject(data.ListCell, Formatting.None);
            Name = data.Name;
        }
    }
}
