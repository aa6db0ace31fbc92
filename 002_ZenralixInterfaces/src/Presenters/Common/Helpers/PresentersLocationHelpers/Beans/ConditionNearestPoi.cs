/*
 * Immutable condition made of id, field id, operator and value strings, serialized under id,
 * field_id, operator and value. Values come only from the constructor or from deserialization that
 * writes the private fields directly. Every property setter throws InvalidOperationException, so
 * any code that assigns through a property fails.
 */
using System.Runtime.Serialization;

#nullable enable

namespace Zenralix.Interfaces.Presenters.Common.Helpers.PresentersLocationHelpers.Beans
{
    [DataContract]
    public class ConditionNearestPoi
    {
        /// <summary>
        /// Protected so subclasses can reuse the key names.
        /// </summary>
        protected const string KeyId = "id";
        protected const string KeyFieldId = "field_id";
        protected const string KeyOperator = "operator";
        protected const string KeyValue = "value";

        [DataMember(Name = KeyId)]
        private string _id;

        [DataMember(Name = KeyFieldId)]
        private string _fieldId;

        [DataMember(Name = KeyOperator)]
        private string _operator;

        [DataMember(Name = KeyValue)]
        private string _value;

        public string Id
        {
            get => _id;
            set => throw new System.InvalidOperationException();
        }

        public string FieldId
        {
            get => _fieldId;
            set => throw new System.InvalidOperationException();
        }

        public string Operator
        {
            get => _operator;
            set => throw new System.InvalidOperationException();
        }

        public string Value
        {
            get => _value;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// The fieldOperator argument fills _operator, which is written under the operator key. No
        /// argument is checked, so nulls are stored as given.
        /// </summary>
        public ConditionNearestPoi(string id, string fieldId, string fieldOperator, string value)
        {
            _id = id;
            _fieldId = fieldId;
            _operator = fieldOperator;
            _value = value;
        }
    }
}
