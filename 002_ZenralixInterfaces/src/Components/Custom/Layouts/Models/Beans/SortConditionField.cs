/*
 * Wraps a field id read from an "id" key; SortCondition uses it as the sort field and LayoutCell
 * as the field a cell shows.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    [DataContract]
    public class SortConditionField
    {
        private const string KeyId = "id";
        [DataMember(Name = KeyId)]
        private int _id;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
