/*
 * Holds a checksum string read into a protected field under the key "hash". The property is
 * read-only, so only deserialization or a subclass can set the value.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.HelpArticles.Models
{
    /// <summary>
    /// Контрольная сумма 
    /// </summary>
    [DataContract]
    public class HelpArticleHash 
    {
        private const string KeyHash = "hash";
        
        [DataMember(Name = KeyHash)]
        protected string _hash;
        
        public string Hash => _hash;
    }
}
