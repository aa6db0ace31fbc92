/*
 * Abstract request body holding a template id and type, written under the keys id and type. Unlike
 * Template, both values are settable and its fields are private.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Templates.ParametersForNetRequests
{
    [DataContract]
    public abstract class SyncTemplate
    {
        [DataMember(Name = "id")]
        private int _id;
        
        [DataMember(Name = "type")]
        private string _type;
        
        public int Id
        {
            get => _id;
            set => _id = value;
        }
        
        public string Type
        {
            get => _type;
            set => _type = value;
        }
    }
}
