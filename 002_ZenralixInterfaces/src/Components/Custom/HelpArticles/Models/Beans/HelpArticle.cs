/*
 * Abstract data-contract base for a help article with an id, a name and a body. The DataMember
 * attributes sit on the protected fields, so subclasses can reach the stored values directly. The
 * public properties only read and write those fields.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.HelpArticles.Models.Beans
{
    /// <summary>
    /// Описание справочной статьи
    /// </summary>
    [DataContract]
    public abstract class HelpArticle 
    {
        private const string KeyId   = "id";
        private const string KeyName = "name";
        private const string KeyBody = "body";

        [DataMember(Name = KeyId)]
        protected int _id;

        [DataMember(Name = KeyName)]
        protected string _name;

        [DataMember(Name = KeyBody)]
        protected string _body;
        
        /// <summary>
        /// Идентификатор справочной статьи
        /// </summary>
        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Body
        {
            get => _body;
            set => _body = value;
        }
    }
}
