using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models.Beans
{
    /// <summary>
    /// Сущность, содержащая список переводов.
    /// </summary>
    [DataContract]
    public class CustomTranslationsResponse
    {
        #region Consts

        /// <summary>
        /// Хеш
        /// </summary>
        private const string KeyHash = "hash";

        /// <summary>
        /// Переводы
        /// </summary>
        private const string KeyItems = "items";

        #endregion

        #region Properties

        /// <summary>
        /// Хеш
        /// </summary>
        [DataMember(Name = KeyHash)]
        private string _hash;

        /// <summary>
        /// Переводы
        /// </summary>
        [DataMember(Name = KeyItems)]
        private IList<CustomTranslationsResponseItem> _items;

        #region Public methods

        /// <summary>
        /// Хеш
        /// </summary>
        public string Hash { get => _hash; set => throw new InvalidOperationException(); }

        /// <summary>
        /// Переводы
        /// </summary>
        public IList<CustomTranslationsResponseItem> Items { get => _items; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
