using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Beans
    {
    /// <summary>
    /// Класс дополнительного представления.
    /// </summary>
    [DataContract]
    public class CustomChildView
        {
        #region Constant

        /// <summary>
        /// Ключ Id жесткого объекта.
        /// </summary>
        protected const string KeyCoId = "co_id";
        /// <summary>
        /// Ключ Алиаса жесткого объекта.
        /// </summary>
        protected const string KeyCoAlias = "co_alias";
        /// <summary>
        /// Ключ Id представления.
        /// </summary>
        protected const string KeyViewId = "view_id";
        /// <summary>
        /// Ключ Алиаса представления.
        /// </summary>
        protected const string KeyViewAlias = "view_alias";
        /// <summary>
        /// Ключ Порядка.
        /// </summary>
        protected const string KeyOrder = "order";

        #endregion Constant

        #region Fields

        /// <summary>
        /// Only the data contract serializer fills these fields; every public setter in this class
        /// throws.
        /// </summary>
        [DataMember(Name = KeyCoId)]
        protected int _coId;

        [DataMember(Name = KeyCoAlias)]
        protected string _coAlias;

        [DataMember(Name = KeyViewId)]
        protected int _viewId;

        [DataMember(Name = KeyViewAlias)]
        protected string _viewAlias;

        [DataMember(Name = KeyOrder)]
        protected int _order;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Id жесткого объекта.
        /// </summary>
        public int CoId
            {
            get { return _coId; }
            // Throws so the view definition stays as received; assignment must go through the
            // field.
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Алиас жесткого объекта.
        /// </summary>
        public string CoAlias
            {
            get { return _coAlias; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Id представления.
        /// </summary>
        public int ViewId
            {
            get { return _viewId; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Алиас представления.
        /// </summary>
        public string ViewAlias
            {
            get { return _viewAlias; }
            set { throw new InvalidOperationException(); }
            }

        /// <summary>
        /// Порядок.
        /// </summary>
        public int Order
            {
            get { return _order; }
            set { throw new InvalidOperationException(); }
            }

        #endregion Properties
        }
    }
