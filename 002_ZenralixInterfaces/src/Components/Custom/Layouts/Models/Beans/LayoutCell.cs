/*
 * Describes one cell of a layout grid: the field it shows (by id), a visibility type, a display
 * name with a show flag, a style, a grid position and placeholder settings. Data flows from the
 * payload into protected fields, and the getters return them unchanged except FieldStyle, which
 * creates a default style on first read when none was received. Every setter throws.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    [DataContract]
    public class LayoutCell
    {
        private const string KeyField = "field";
        private const string KeyType = "type";
        private const string KeyDisplayName = "display_name";
        private const string KeyShowName = "show_name";
        private const string KeyStyle = "style";
        private const string KeyPosition = "position";
        private const string KeyShowPlaceholder = "show_placeholder";
        private const string KeyPlaceholder = "placeholder";

        /// <summary>
        /// Reuses SortConditionField, so the "field" key holds an object carrying an "id".
        /// </summary>
        [DataMember(Name = KeyField)]
        protected SortConditionField _field;

        [DataMember(Name = KeyType)]
        protected LayoutCellVisibilityType _type;

        [DataMember(Name = KeyDisplayName)]
        protected String _displayName;

        [DataMember(Name = KeyShowName)]
        protected bool _showName;

        [DataMember(Name = KeyStyle)]
        protected FieldStyle _style;

        [DataMember(Name = KeyPosition)]
        protected FieldPosition _position;

        /// <summary>
        /// The flag and the placeholder text are separate keys, and the text getter returns the
        /// text even when the flag is false.
        /// </summary>
        [DataMember(Name = KeyShowPlaceholder)]
        protected bool _showPlaceholder;

        [DataMember(Name = KeyPlaceholder)]
        protected String _placeholder;

        public SortConditionField Field
        {
            get { return _field; }
            set { throw new InvalidOperationException(); }
        }

        public LayoutCellVisibilityType Type
        {
            get { return _type; }
            set { throw new InvalidOperationException(); }
        }

        public String DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public Boolean ShowName
        {
            get
            {
                return _showName;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public FieldStyle FieldStyle
        {
            get
            {
                // Created on first read so callers never get null; the new style has Left
                // alignment and default values otherwise, and later reads return the same
                // instance.
                if (_style == null)
                {
                    _style = new FieldStyle();
                }
                return _style;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public FieldPosition FieldPosition
        {
            // Unlike the style, the position is not created on demand, so this returns null when
            // the payload has no "position" key.
            get
            {
                return _position;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public bool ShowPlaceholder
        {
            get
            {
                return _showPlaceholder;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public string Placeholder
        {
            get
            {
                return _placeholder;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
