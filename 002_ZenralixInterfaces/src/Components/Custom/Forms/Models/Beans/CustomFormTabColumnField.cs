/*
 * A single field placement within a column: alias, display, row count and placeholder, all read
 * from data members. Alias is the only property with a working setter, which lets
 * CustomFormTabColumn build an entry from a bare alias string. Assigning any other property throws
 * InvalidOperationException, and Rows is 0 when "rows" is absent.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomFormTabColumnField
    {
        private const string KeyAlias = "alias";
        private const string KeyDisplay = "display";
        private const string KeyRows = "rows";
        private const string KeyPlaceholder = "placeholder";

        [DataMember(Name = KeyAlias)]
        protected string _alias = null!;

        [DataMember(Name = KeyDisplay)]
        protected string? _display;

        [DataMember(Name = KeyRows)]
        protected int _rows;

        [DataMember(Name = KeyPlaceholder)]
        protected string? _placeholder;

        #region Properties

        public string Alias
        {
            get => _alias;
            set => _alias = value;
        }

        public string? Display
        {
            get => _display;
            set => throw new System.InvalidOperationException();
        }

        public int Rows
        {
            get => _rows;
            set => throw new System.InvalidOperationException();
        }

        public string? Placeholder
        {
            get => _placeholder;
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
