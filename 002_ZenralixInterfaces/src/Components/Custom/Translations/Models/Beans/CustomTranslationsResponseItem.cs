using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models.Beans
{
    /// <summary>
    /// Сущность перевода.
    /// </summary>
    [DataContract]
    public class CustomTranslationsResponseItem
    {
        #region Consts

        /// <summary>
        /// Key
        /// </summary>
        private const string KeyName = "name";

        /// <summary>
        /// Translation
        /// </summary>
        private const string KeyValue = "value";

        #endregion

        #region Properties

        /// <summary>
        /// Key
        /// </summary>
        [DataMember(Name = KeyName)]
        protected string _name;

        /// <summary>
        /// Translation
        /// </summary>
        [DataMember(Name = KeyValue)]
        private Dictionary<string, string> _value;

        #region Public methods

        /// <see cref="_name"/>
        public string Name { get => _name; set => throw new InvalidOperationException(); }

        /// <see cref="_value"/>
        public Dictionary<string, string> Value { get => _value; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
