/*
 * Models one dynamic parameter of a custom instance: alias, id, current value, old value and
 * default-value data. Constructors build it from plain values, add the old value and then the
 * default value by chaining, or copy another parameter. The properties read and write base-class
 * fields directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans
{
    [DataContract]
    public class CustomDynamicParamStandard : CustomDynamicParam
    {
        protected CustomDynamicParamStandard()
        {
        }

        public CustomDynamicParamStandard(string alias, int id, string value)
        {
            _alias = alias;
            _id = id;
            _value = value;
        }

        public CustomDynamicParamStandard(string alias, int id, string value, string oldValue)
            : this(alias, id, value)
        {
            // An old value is taken when none is held yet, or when it differs from the held one
            // ignoring case; for example, a held "Abc" and a new "abc" keeps "Abc".
            if (_oldValue == null || !oldValue.ToLower().Equals(_oldValue.ToLower()))
                _oldValue = oldValue;
        }

        public CustomDynamicParamStandard(string alias, int id, string value, string oldValue,
            DynamicDefaultValueStandard defaultValue)
            : this(alias, id, value, oldValue)
        {
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// Assigns the same default-value lists as the source, so later changes to those lists show
        /// in both parameters.
        /// </summary>
        public CustomDynamicParamStandard(CustomDynamicParam dynParam)
        {
            _alias = dynParam.Alias;
            _id = dynParam.Id;
            _value = dynParam.Value;
            _oldValue = dynParam.OldValue;
            _defaultValue = dynParam.DefaultValue;
            _defaultValueData = dynParam.DefaultValueData;
            _defaultValues = dynParam.DefaultValues;
            _defaultValuesData = dynParam.DefaultValuesData;
        }


        public override DynamicDefaultValue DefaultValue
        {
            get => _defaultValue;
            set => _defaultValue = value;
        }

        public override IList<DynamicDefaultValue> DefaultValues
        {
            get => _defaultValues;
            set => _defaultValues = value;
        }

        public override IList<DynamicParamDataAttribute> DefaultValueData
        {
            get => _defaultValueData;
            set => _defaultValueData = value;
        }

        public override IList<IList<DynamicParamDataAttribute>> DefaultValuesData
        {
            get => _defaultValuesData;
            set => _defaultValuesData = value;
        }
    }
}
