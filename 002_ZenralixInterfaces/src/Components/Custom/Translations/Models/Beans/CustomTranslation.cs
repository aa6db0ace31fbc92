/*
 * Abstract data-contract base for a translation entry: a key serialized as "name" and a dictionary
 * of translations serialized as "value". The int id field has no DataMember attribute, so it is
 * not among the serialized members and stays 0 unless a subclass assigns it. Every public setter
 * throws InvalidOperationException, so values arrive only through deserialization or subclass code
 * writing the protected fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models.Beans
{
    /// <summary>
    /// Сущность перевода
    /// </summary>
    [DataContract]
    public abstract class CustomTranslation
    {
        #region Consts

        private const string KeyName = "name";
        private const string KeyValue = "value";

        #endregion

        #region Properties

        /// <summary>
        /// Id справочника
        /// </summary>
        protected int _coId;

        /// <summary>
        /// Ключ перевода
        /// </summary>
        [DataMember(Name = KeyName)]
        protected string _name;

        /// <summary>
        /// Словарь переводов
        /// </summary>
        [DataMember(Name = KeyValue)]
        protected Dictionary<string, string> _value;

        #region Public methods

        /// <see cref="_coId"/>
        public int CoId { get => _coId; set => throw new InvalidOperationException(); }

        /// <see cref="_name"/>
        public string Name { get => _name; set => throw new InvalidOperationException(); }

        /// <see cref="_value"/>
        public Dictionary<string, string> Value { get => _value; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
