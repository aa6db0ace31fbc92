/*
 * Describes a screen layout received as a data contract: a name, a grid of LayoutCell entries with
 * a grid width, a sort condition, a filter and grouping settings. Id and hash come from the
 * CustomResource base under its "id" and "hash" keys. Only deserialization fills the fields; every
 * public setter here throws.
 */
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers.ParametersForNetRequests;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    /// <summary>
    /// Описание макета экрана
    /// </summary>
    [DataContract]
    public class CustomLayout : CustomResource
    {
        private const string KeyName = "name";
        private const string KeyGrid = "grid";
        private const string KeyGridWidth = "grid_width";
        private const string KeySortCondition = "sort";
        private const string KeyIsGrouped = "is_grouped";
        private const string KeyGroupBy = "group_by";
        private const string KeyCustomFilter = "custom_filter";
        [DataMember(Name = KeyName)]
        protected String _name;

        /// <summary>
        /// Null when the payload has no "grid" key; each cell carries its own style and position.
        /// </summary>
        [DataMember(Name = KeyGrid)]
        protected IList<LayoutCell> _listCell;

        [DataMember(Name = KeyGridWidth)]
        protected Int32 _gridWidth;

        /// <summary>
        /// Read from the "sort" key; SortCondition parses its direction string on each read.
        /// </summary>
        [DataMember(Name = KeySortCondition)]
        protected SortCondition _contentSort;

        /// <summary>
        /// FilterCondition is a struct, so with no payload value this holds a default whose
        /// SortCondition and KeyWord are null.
        /// </summary>
        [DataMember(Name = KeyCustomFilter)]
        protected FilterCondition _filterCondition;

        [DataMember(Name = KeyIsGrouped)]
        protected bool _isGrouped;

        /// <summary>
        /// Read from "group_by". The grouping flag is a separate key, so this can hold a value
        /// while IsGrouped is false.
        /// </summary>
        [DataMember(Name = KeyGroupBy)]
        protected int _groupBy;

        /// <summary>
        /// Название
        /// </summary>
        public String Name
        {
            get { return _name; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Сетка
        /// </summary>
        public IList<LayoutCell> ListCell
        {
            get { return _listCell; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Ширина сетки
        /// </summary>
        public Int32 GridWidth
        {
            get { return _gridWidth; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Сортировка
        /// </summary>
        public SortCondition ContentSort
        {
            get { return _contentSort; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Фильтр
        /// </summary>
        public FilterCondition FilterCondition
        {
            // Returns a copy of the struct; setting properties on the result does not change this
            // layout.
            get
            {
                return _filterCondition;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Should group list or not
        /// </summary>
        public bool IsGrouped
        {
            get
            {
                return _isGrouped;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Group by field ID
        /// </summary>
        public int GroupBy
        {
            get
            {
                return _groupBy;
            }

            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
