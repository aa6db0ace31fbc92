using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models.Beans
{
    /// <summary>
    /// Сущность, содержащая хеш обновленного справочника.
    /// </summary>
    [DataContract]
    public class CustomTranslationsUpdatesResponse
    {
        #region Consts

        /// <summary>
        /// Id обновленного справочника
        /// </summary>
        private const string KeyCoId = "co_id";

        /// <summary>
        /// Обновленный хеш
        /// </summary>
        private const string KeyHash = "hash";

        #endregion

        #region Properties

        /// <summary>
        /// Id обновленного справочника
        /// </summary>
        [DataMember(Name = KeyCoId)]
        private int _coId;

        /// <summary>
        /// Обновленный хеш
        /// </summary>
        [DataMember(Name = KeyHash)]
        private string _hash;

        #region Public methods

        /// <summary>
        /// Id обновленного справочника
        /// </summary>
        public int CoId { get => _coId; set => throw new InvalidOperationException(); }

        /// <summary>
        /// Обновленный хеш
        /// </summary>
        public string Hash { get => _hash; set => throw new InvalidOperationException(); }

        #endregion

        #endregion
    }
}
