using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Translations.Models.Beans
{
    /// <summary>
    /// Сущность ссылки на файл
    /// </summary>
    [DataContract]
    public class CustomTranslationsArchiveResult
    {
        #region Consts

        /// <summary>
        /// Link
        /// </summary>
        protected const string KeyLink = "link";

        #endregion

        #region Properties
        
        /// <summary>
        /// Link
        /// </summary>
        [DataMember(Name = KeyLink)]
        public string Link { get; set; }

        #endregion
    }
}
