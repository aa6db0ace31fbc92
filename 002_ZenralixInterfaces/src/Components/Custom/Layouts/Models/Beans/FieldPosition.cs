/*
 * Gives a layout cell's grid placement: row, column, width and column span, each optional in the
 * payload.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    /// <summary>
    /// Ячейка макета
    /// </summary>
    [DataContract]
    public class FieldPosition
    {
        private const string KeyRow = "row";
        private const string KeyColumn = "col";
        private const string KeyWidth = "width";
        private const string KeyColspan = "colspan";

        /// <summary>
        /// All four fields are nullable and private, so a key missing from the payload stays null
        /// and only deserialization can set them.
        /// </summary>
        [DataMember(Name = KeyRow)]
        private int? _row;

        [DataMember(Name = KeyColumn)]
        private int? _column;

        [DataMember(Name = KeyWidth)]
        private int? _width;

        [DataMember(Name = KeyColspan)]
        private int? _colspan;

        /// <summary>
        /// Each getter maps a missing value to 0, so a cell with no position keys reads as row 0,
        /// column 0, width 0 and colspan 0.
        /// </summary>
        public Int32 Row
        {
            get { return _row.GetValueOrDefault(); }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public Int32 Column
        {
            get { return _column.GetValueOrDefault(); }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public Int32 Width
        {
            get { return _width.GetValueOrDefault(); }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public Int32 Colspan
        {
            get { return _colspan.GetValueOrDefault(); }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
