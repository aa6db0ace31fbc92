/*
 * Carries the text style of a layout cell as read from a data-contract payload: font size,
 * alignment, bold, italic, color and wrapping. All fields are private and every setter throws, so
 * values come only from deserialization or the field defaults.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    [DataContract]
    public class FieldStyle
    {
        private const string KeyFontSize = "font_size";
        private const string KeyAlign = "align";
        private const string KeyBold = "bold";
        private const string KeyItalic = "italic";
        private const string KeyColor = "color";
        private const string KeyWrap = "wrap";


        /// <summary>
        /// With no payload value this holds the zero value of the FontSize enum.
        /// </summary>
        [DataMember(Name = KeyFontSize)]
        private FontSize _size;

        /// <summary>
        /// Left is the value when the style is created with new, which LayoutCell does when no
        /// style was received.
        /// </summary>
        [DataMember(Name = KeyAlign)]
        private FontAlign _align = FontAlign.Left;

        [DataMember(Name = KeyBold)]
        private bool _bold;

        [DataMember(Name = KeyItalic)]
        private bool _italic;

        /// <summary>
        /// Kept as the raw string from "color"; nothing here parses or checks it.
        /// </summary>
        [DataMember(Name = KeyColor)]
        private String _color;

        [DataMember(Name = KeyWrap)]
        private bool _wrap;

        public FontSize Size
        {
            get { return _size; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public FontAlign Align
        {
            get { return _align; }

            set
            {
                throw new InvalidOperationException();
            }
        }

        public Boolean IsBold
        {
            get { return _bold; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public Boolean IsItalic
        {
            get { return _italic; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public String Color
        {
            get { return _color; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public Boolean IsWrap
        {
            get { return _wrap; }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
