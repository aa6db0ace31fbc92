/*
 * A form tab with a title, an optional alias and a list of columns. The "title" key may hold a
 * plain string or an object with "name" and "alias". After deserialization a hook flattens either
 * form into _title, and the object form may also override _alias. Before serialization the title
 * is written back as a plain string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomFormTab
    {
        private const string KeyTitle = "title";
        private const string KeyName = "name";
        private const string KeyAlias = "alias";
        private const string KeyColumns = "columns";

        /// <summary>
        /// Raw title exactly as received, either a string or an object; only the two hooks convert
        /// between it and _title.
        /// </summary>
        [DataMember(Name = KeyTitle)]
        protected object _deserializedTitle = null!;

        protected string _title = null!;

        [DataMember(Name = KeyAlias)]
        protected string? _alias;

        [DataMember(Name = KeyColumns)]
        protected IList<CustomFormTabColumn> _columns = null!;

        #region Custom Serialization

        /// <summary>
        /// Runs after deserialization. A title of {"name":"Info","alias":"info"} gives Title "Info"
        /// and Alias "info". An object without "alias" keeps the top-level alias, and a missing
        /// title gives an empty Title.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializing(StreamingContext context)
        {
            _title = string.Empty;
            if (_deserializedTitle == null) return;

            if (_deserializedTitle is string)
            {
                _title = System.Convert.ToString(_deserializedTitle)!;
                return;
            }

            JToken json = JToken.FromObject(_deserializedTitle);
            _title = (string?) json.SelectToken(KeyName) ?? string.Empty;
            _alias = (string?) json.SelectToken(KeyAlias) ?? _alias;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            _deserializedTitle = _title;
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

        public IList<CustomFormTabColumn> Columns
        {
            get => _columns;
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
