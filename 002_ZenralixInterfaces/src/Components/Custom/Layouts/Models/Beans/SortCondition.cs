/*
 * Holds a layout sort: the field to sort by and a direction that is kept as the raw "order" string
 * and turned into LayoutSortOrder on every read.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    [DataContract]
    public class SortCondition
    {
        private const string KeyField = "field";
        private const string KeyDirection = "order";
        [DataMember(Name = KeyField)]
        private SortConditionField _field;

        /// <summary>
        /// Raw string that Direction maps: for example "desc" gives Desc and "asc" gives Asc.
        /// </summary>
        [DataMember(Name = KeyDirection)]
        private string _direction;

        public SortConditionField Field
        {
            get { return _field; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public LayoutSortOrder Direction
        {
            get
            {
                // A null, empty or "none" direction means no sorting.
                if (String.IsNullOrEmpty(_direction) || object.Equals(_direction, "none"))
                { return LayoutSortOrder.None; }

                // Any remaining value other than exactly "asc", including "ASC", counts as descending.
                if (!object.Equals(_direction, "asc"))
                { return LayoutSortOrder.Desc; }

                // Reached only when the string is exactly "asc".
                return LayoutSortOrder.Asc;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
