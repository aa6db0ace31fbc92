/*
 * Builds a layout bean from a stored database row. The constructor copies the scalar columns
 * directly and parses the JSON text columns for sort, filter and cells back into objects,
 * reversing the serialization done in CustomLayoutDto.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Layouts.Standard.Models.Beans
{
    /// <inheritdoc/>
    [DataContract]
    public class CustomLayoutStandard : CustomLayout
    {
        /// <summary>
        /// Owner id copied from the row. It is private and set only in the DTO constructor.
        /// </summary>
        private int CoId { get; }

        /// <inheritdoc/>
        protected CustomLayoutStandard() : base()
        {
        }

        /// <inheritdoc/>
        public CustomLayoutStandard(CustomLayoutDto dto)
        {
            _id = dto.Id;
            CoId = dto.CoId;
            _hash = dto.Hash;

            // A column written from a null value holds the text "null", which deserializes back to
            // null here.
            _contentSort = JsonConvert.DeserializeObject<SortCondition>(dto.ContentSort);
            _filterCondition = JsonConvert.DeserializeObject<FilterCondition>(dto.FilterCondition);
            _isGrouped = dto.IsGrouped;
            _groupBy = dto.GroupBy;
            _gridWidth = dto.GridWidth;
            _listCell = JsonConvert.DeserializeObject<IList<LayoutCell>>(dto.ListCell);

            _name = dto.Name;
        }
    }
}
