/*
 * Request body pairing an action string with a token, serialized through its private fields under
 * the keys action and token. Both properties simply pass values through with no checks, so null
 * values stay null.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class SetupPushNotifications
    {
        private const string KeyAction = "action";
        private const string KeyToken = "token";
        
        [DataMember(Name = KeyAction)]
        private string _action;
        
        [DataMember(Name = KeyToken)]
        private string _token;
        
        public string Action
        {
            get => _action;
            set => _action = value;
        }
        
        public string Token
        {
            get => _token;
            set => _token = value;
        }
    }
}
