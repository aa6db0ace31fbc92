/*
 * Carries a single hash string, deserialised from the "hash" key into a private field that has no
 * public setter.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ActivityEvents.Models
{
    [DataContract]
    public class ActivityEventHash
    {
        private const string KeyHash = "hash";

        [DataMember(Name = KeyHash)]
        private string _hash;

        public string Hash { get => _hash; }
    }
}
