/*
 * A form column that lists field placements, may contain subcolumns and can point to an embedded
 * view. The "fields" array may mix bare alias strings with field objects, and "title" may be a
 * string or an object with name and alias. After deserialization a hook turns these into _fields
 * and _title; before serialization a hook writes the title back as a string and the fields back as
 * objects. Fields merges this column's own fields with those of its direct subcolumns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomFormTabColumn
    {
        private const string KeyTitle = "title";
        private const string KeyName = "name";
        private const string KeyAlias = "alias";
        private const string KeyEmbeddedView = "embedded_view";
        private const string KeyFields = "fields";
        private const string KeySubcolumns = "columns";
        private const string KeyShowLabels = "show_labels";

        [DataMember(Name = KeyTitle)]
        protected object _deserializedTitle = null!;


        protected string _title = null!;

        [DataMember(Name = KeyAlias)]
        protected string? _alias;

        [DataMember(Name = KeyEmbeddedView)]
        protected CustomFormTabEmbeddedView _embeddedView = null!;

        [DataMember(Name = KeyFields)]
        protected IList<object> _deserializedFields = null!;

        protected IList<CustomFormTabColumnField> _fields = null!;

        [DataMember(Name = KeySubcolumns)]
        protected IList<CustomFormTabColumn> _deserializedSubcolumns = null!;

        [DataMember(Name = KeyShowLabels)]
        protected bool? _showLabels;

        #region Custom Serialization

        [OnDeserialized]
        private void OnDeserializing(StreamingContext context)
        {
            DeserializingFields();
            DeserializingTitle();
        }

        private void DeserializingFields()
        {
            // _fields always gets a new list, even when "fields" is absent, so it is non-null
            // after deserialization. An entry "notes" becomes a field whose only value is Alias
            // "notes", and an object entry is converted with ToObject. Entries of any other type,
            // and objects whose conversion throws, are dropped; the remaining entries keep their
            // order.
            _fields = new List<CustomFormTabColumnField>();
            if (_deserializedFields != null)
            {
                foreach (object field in _deserializedFields)
                {
                    if (field is string) _fields.Add(new CustomFormTabColumnField() {Alias = System.Convert.ToString(field)!});
                    else if (field is JToken jToken)
                    {
                        try
                        {
                            _fields.Add(jToken.ToObject<CustomFormTabColumnField>());
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void DeserializingTitle()
        {
            _title = string.Empty;
            if (_deserializedTitle == null) return;

            if (_deserializedTitle is string)
            {
                _title = System.Convert.ToString(_deserializedTitle)!;
                return;
            }

            // A title of {"name":"Details"} gives Title "Details" and keeps the top-level alias; a
            // missing title gives an empty string.
            JToken json = JToken.FromObject(_deserializedTitle);
            _title = (string?) json.SelectToken(KeyName) ?? string.Empty;
            _alias = (string?) json.SelectToken(KeyAlias) ?? _alias;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            SerializingTitle();
            SerializingFields();
        }

        private void SerializingTitle()
        {
            _deserializedTitle = _title;
        }

        private void SerializingFields()
        {
            // Replaces the raw list so that each field goes out as a full object; alias-only
            // string entries from the input are not written back as strings.
            _deserializedFields = new List<object>();

            if ((_fields?.Count ?? 0) > 0)
            {
                foreach (var field in _fields!)
                {
                    _deserializedFields.Add(field);
                }
            }
        }

        #endregion

        #region Properties

        public string Title
        {
            get => _title;
            set => throw new System.InvalidOperationException();
        }

        public string? Alias
        {
            get => _alias;
            set => throw new System.InvalidOperationException();
        }

        public CustomFormTabEmbeddedView EmbeddedView
        {
            get => _embeddedView;
            set => throw new System.InvalidOperationException();
        }

        public IList<CustomFormTabColumnField> Fields
        {
            get
            {
                // Copies this column's own fields, then appends the _fields of each direct
                // subcolumn, so deeper subcolumns are not visited. Own fields [a, b] with
                // subcolumns holding [c] and [d, e] give [a, b, c, d, e]. The result is a new
                // list, so changing it leaves the column unchanged.
                var fields = new List<CustomFormTabColumnField>(this._fields);
                var subcolumns = _deserializedSubcolumns?.SelectMany(x => x._fields).ToList() ?? new List<CustomFormTabColumnField>();
                fields.AddRange(subcolumns);
                return fields;
            }
            set => throw new System.InvalidOperationException();
        }

        public bool ShowLabels
        {
            // A missing "show_labels" means true; only an explicit false hides labels.
            get => !_showLabels.HasValue || _showLabels.Value;
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
