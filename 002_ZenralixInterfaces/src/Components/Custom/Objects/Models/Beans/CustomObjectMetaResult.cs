/*
 * Carries two strings from a response: a link and a zip link, under "link" and "zip_link". Both
 * properties have plain setters, unlike most beans here.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Beans
{
    [DataContract]
    public class CustomObjectMetaResult
    {
        private const string KeyLink = "link";
        private const string KeyZipLink = "zip_link";
        /// <summary>
        /// Link
        /// </summary>
        [DataMember(Name = KeyLink)]
        public string Link { get; set; }

        /// <summary>
        /// ZipLink
        /// </summary>
        [DataMember(Name = KeyZipLink)]
        public string ZipLink { get; set; }
    }
}
