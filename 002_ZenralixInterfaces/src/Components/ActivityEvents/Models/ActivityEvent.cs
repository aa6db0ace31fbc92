/*
 * Holds one activity event as a data contract whose fields map to snake_case keys, plus a nested
 * compilation head carrying an id and a hash. Values enter only through deserialisation or derived
 * classes, because every public setter throws. Consumers read everything through the getters.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ActivityEvents.Models
{
    /// <summary>
    /// Abstract, so instances come only from derived types. The DataMember names below set the wire
    /// keys, so renaming a constant changes the serialised format.
    /// </summary>
    [DataContract]
    public abstract class ActivityEvent
    {
        private const string KeyTableId = "table_id";
        private const string KeyId = "id";
        private const string KeyCanPartial = "can_partial";
        private const string KeyRequiredSite = "required_site";
        private const string KeyName = "name";
        /// <summary>
        /// The Compilation property is serialised under the key "compilation" whatever the constant
        /// is called, and that nested object maps to CompilationHead.
        /// </summary>
        private const string KeyCondition = "compilation";
        private const string KeyDefaultDuration = "default_duration";
        private const string KeyCanCreate = "can_create";
        private const string KeyNaAvailable = "na_available";
        private const string KeySkipAvailable = "skip_available";

        /// <summary>
        /// Fields are protected so derived types can fill them. DataMember sits on the fields, so
        /// the serialiser writes them directly without going through the throwing setters.
        /// </summary>
        [DataMember(Name = KeyTableId)]
        protected int _tableId;

        [DataMember(Name = KeyId)]
        protected int _id;

        [DataMember(Name = (KeyCanPartial))]
        protected bool _canPartial;

        [DataMember(Name = (KeyRequiredSite))]
        protected bool _requiredSite;

        [DataMember(Name = KeyName)]
        protected string _name;

        [DataMember(Name = KeyCondition)]
        protected CompilationHead _compilation;

        [DataMember(Name = KeyDefaultDuration)]
        protected long _defaultDuration;

        [DataMember(Name = KeyCanCreate)]
        protected bool _canCreate;

        [DataMember(Name = (KeyNaAvailable))]
        protected bool _naAvailable;

        [DataMember(Name = KeySkipAvailable)]
        protected bool _skipAvailable;

        /// <summary>
        /// Each setter throws InvalidOperationException, so assigning any of these properties fails
        /// at run time; change the protected fields instead.
        /// </summary>
        public int TableId { get => _tableId; set => throw new System.InvalidOperationException(); }

        public int Id { get => _id; set => throw new System.InvalidOperationException(); }

        public bool CanPartial { get => _canPartial; set => throw new System.InvalidOperationException(); }

        public bool RequiredSite { get => _requiredSite; set => throw new System.InvalidOperationException(); }

        public string Name { get => _name; set => throw new System.InvalidOperationException(); }

        public CompilationHead Compilation { get => _compilation; set => throw new System.InvalidOperationException(); }

        public long DefaultDuration { get => _defaultDuration; set => throw new System.InvalidOperationException(); }

        public bool CanCreate { get => _canCreate; set => throw new System.InvalidOperationException(); }

        public bool NaAvailable { get => _naAvailable; set => throw new System.InvalidOperationException(); }

        public bool SkipAvailable { get => _skipAvailable; set => throw new System.InvalidOperationException(); }

        /// <summary>
        /// Read-only view of a compilation head: an id and a hash.
        /// </summary>
        public interface ICompilationHead
        {
            public int Id { get; }

            public string Hash { get; }
        }

        [DataContract]
        public class CompilationHead : ActivityEvent.ICompilationHead
        {
            private const string KeyHash = "hash";

            /// <summary>
            /// Serialised under "id", the same key the outer class uses for its own id.
            /// </summary>
            [DataMember(Name = "id")]
            protected int _id;

            [DataMember(Name = KeyHash)]
            protected string _hash;

            /// <summary>
            /// Created with new and no arguments, Id is 0 and Hash is the empty string rather than
            /// null.
            /// </summary>
            public CompilationHead()
            {
                _id = 0;
                _hash = string.Empty;
            }

            public CompilationHead(int id, string hash)
            {
                _id = id;
                _hash = hash;
            }
            
            /// <summary>
            /// Virtual so derived types can override. Unlike the outer class, these properties have
            /// no setters at all.
            /// </summary>
            public virtual int Id { get => _id; }
            
            public virtual string Hash { get => _hash; }
        }
    }
}
