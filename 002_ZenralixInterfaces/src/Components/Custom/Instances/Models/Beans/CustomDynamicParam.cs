/*
 * Models one dynamic parameter of a record as exchanged in JSON: id, alias, current and old value,
 * a default value and attached data. Because default_value and data may arrive either as one
 * object or as an array, the serializer first stores them untyped. After deserialization a
 * callback sorts them into the single or the list form, and before serialization a callback copies
 * whichever form is set back into those untyped fields.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <example>
    /// {
    ///    "id": 3334,
    ///    "alias": "start_date_dynamic",
    ///    "value": "20100101",
    ///    "old_value": "",
    ///    "default_value": null,
    ///    "data": null
    /// }
    /// </example>
    [DataContract]
    public class CustomDynamicParam
    {
        private const string KeyId = "id";
        private const string KeyAlias = "alias";
        private const string KeyValue = "value";
        private const string KeyOldValue = "old_value";
        private const string KeyDefaultValue = "default_value";
        private const string KeyData = "data";

        [DataMember(Name = KeyId)]
        protected int _id;

        [DataMember(Name = KeyValue)]
        protected object _value; // NOTE: string || JToken[] || JToken([) || bool || double
        
        [DataMember(Name = KeyAlias)]
        protected string _alias;

        [DataMember(Name = KeyOldValue)]
        protected string _oldValue;

        /// <summary>
        /// Raw slot filled by the serializer; only the callbacks below move data between it and the
        /// typed default value fields.
        /// </summary>
        [DataMember(Name = KeyDefaultValue)]
        private object _deserializedDefaultValue; // NOTE: if array object so -> IList, else DynamicDefaultValue

        protected DynamicDefaultValue _defaultValue;

        protected IList<DynamicDefaultValue> _defaultValues;

        [DataMember(Name = KeyData)]
        private object _deserializedData; // NOTE: if array of array object so -> IList<IList<DynamicParamDataAttribute>>, else IList<DynamicParamDataAttribute>

        protected IList<DynamicParamDataAttribute> _defaultValueData;

        protected IList<IList<DynamicParamDataAttribute>> _defaultValuesData;

        /// <summary>
        /// The array pass runs first, so an array default value lands in DefaultValues and the
        /// object pass then skips it. Data is handled only by the array pass, so a non-array data
        /// value leaves both data lists null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializing(StreamingContext context)
        {
            TryDeserializeArray();
            TryDeserializeObject();
        }

        /// <summary>
        /// Writes the single default value when one is set and otherwise the list, which may itself
        /// be null; data follows the same rule. After reading "default_value": [{...}],
        /// _defaultValue is still null, so the list is written back as an array.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            _deserializedDefaultValue = _defaultValue;
			if (_defaultValue == null)
			{
				_deserializedDefaultValue = _defaultValues;
			}
			
            _deserializedData = _defaultValueData;
			if (_defaultValueData == null)
			{
				_deserializedData = _defaultValuesData;
			}
        }

        /// <summary>
        /// Every setter here throws InvalidOperationException, so callers only read; values come
        /// from the serializer writing the fields directly, and derived classes may override these
        /// virtual members.
        /// </summary>
        public virtual int Id
        {
            get => _id;
            set => throw new InvalidOperationException();
        }

        public virtual string Alias
        {
            get => _alias;
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns null for a missing value and otherwise the string form chosen by GetTypedStr.
        /// </summary>
        public virtual string Value
        {
            get
            {
                if (_value == null)
                {
                    return null;
                }

                return GetTypedStr();
            }
            set => throw new InvalidOperationException();
        }

        public virtual string OldValue
        {
            get => _oldValue;
            set => throw new InvalidOperationException();
        }

        public virtual DynamicDefaultValue DefaultValue
        {
            get => _defaultValue;
            set => throw new InvalidOperationException();
        }

        public virtual IList<DynamicDefaultValue> DefaultValues
        {
            get => _defaultValues;
            set => throw new InvalidOperationException();
        }

        public virtual IList<DynamicParamDataAttribute> DefaultValueData
        {
            get => _defaultValueData;
            set => throw new InvalidOperationException();
        }

        public virtual IList<IList<DynamicParamDataAttribute>> DefaultValuesData
        {
            get => _defaultValuesData;
            set => throw new InvalidOperationException();
        }

        private void TryDeserializeArray()
        {
            TryDeserializeDefaultValues();
            TryDeserializeDefaultValueData();
        }

        private void TryDeserializeDefaultValues()
        {
            if (!(_deserializedDefaultValue is JArray jArray))
            {
                return;
            }

            try
            {
                _defaultValues = jArray.ToObject<IList<DynamicDefaultValue>>();
            }
            catch (Exception)
            {
                // An element that cannot be converted discards the whole list rather than leaving
                // a partial one.
                _defaultValues = null;
            }
        }

        private void TryDeserializeDefaultValueData()
        {
            if (!(_deserializedData is JArray jArray))
            {
                return;
            }

            try
            {
                // The first element decides the shape: [[{...}],[{...}]] becomes
                // DefaultValuesData, [{...}] becomes DefaultValueData, and an empty array, whose
                // first element is null, becomes an empty DefaultValueData list.
                if (jArray.FirstOrDefault() is JArray)
                {
                    _defaultValuesData = jArray.ToObject<IList<IList<DynamicParamDataAttribute>>>();
                }
                else
                {
                    _defaultValueData = jArray.ToObject<IList<DynamicParamDataAttribute>>();
                }
            }
            catch (Exception)
            {
                // A failed conversion clears both shapes.
                _defaultValueData = null;
                _defaultValuesData = null;
            }
        }

        private void TryDeserializeObject()
        {
            // An array default value was already handled by the array pass, and this guard keeps
            // it from being read as one object.
            if (_deserializedDefaultValue is JArray)
            {
                return;
            }

            TryDeserializeDefaultValue();
        }

        private void TryDeserializeDefaultValue()
        {
            if (!(_deserializedDefaultValue is JToken jToken))
            {
                return;
            }

            try
            {
                _defaultValue = jToken.ToObject<DynamicDefaultValue>();

                // An object with no id, name or text counts as no default:
                // {"id":0,"name":"","text":null} ends with DefaultValue null, so OnSerializing
                // then falls back to the list.
                if (_defaultValue.Id == 0 && string.IsNullOrEmpty(_defaultValue.Name) && string.IsNullOrEmpty(_defaultValue.Text))
                {
					_defaultValue = null;
				}
            }
            catch (Exception)
            {
                _defaultValue = null;
            }
        }

        private string GetTypedStr()
        {
            switch (_value)
            {
                // Spelled out in lower case because bool.ToString gives "True" and "False".
                case bool boolValue:
                    return boolValue ? "true" : "false";
                case DateTime dateTimeValue:
                    return dateTimeValue.ToZenralixFormatString();
                // Arrays and objects are written as compact JSON, so [1, 2] comes back as "[1,2]".
                case JArray jArray:
                    return jArray.ToString(Newtonsoft.Json.Formatting.None);
                case JObject jObj:
                    return jObj.ToString(Newtonsoft.Json.Formatting.None);
                // A fixed culture keeps the dot as decimal separator whatever the current culture,
                // so 2.5 becomes "2.5" and not "2,5".
                case double doubleValue:
                    return doubleValue.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
                default:
                    return _value.ToString();
            }
        }
    }
}
