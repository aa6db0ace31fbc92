/*
 * Base for an object description read from a data-contract payload: id, names, alias, icon,
 * scripts, order, a system flag and a nested block of hashes. Most values enter only through
 * deserialization into protected fields, and their setters throw; Id and Name are the exceptions
 * and can be assigned. The public Hash reads the nested ListHash rather than the top-level "hash"
 * field. ListHash is created on first access when absent, so hash reads never return null.
 * IconFileName is derived from Id and the icon URL on each read.
 */
using System.IO;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers.ParametersForNetRequests;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Beans
{
    /// <summary>
    /// Prototype for object
    /// </summary>
    [DataContract]
    public abstract class CustomObject
    {
        private const string KeyId = "id";
        private const string KeyHash = "hash";
        private const string KeySingular = "singular";
        private const string KeyPlural = "plural";
        private const string KeyAlias = "alias";
        private const string KeyName = "name";
        private const string KeyImage = "image";
        private const string KeyVisibleRule = "visibility_rule";
        private const string KeyAccessScript = "access_script";
        /// <summary>
        /// Protected rather than private so derived types can reuse the "order" key name.
        /// </summary>
        protected const string KeyOrder = "order";
        private const string KeyHashes = "hashes";
        private const string KeySystem = "system";

        [DataMember(Name = KeyId)]
        protected int _id;

        /// <summary>
        /// Filled from the top-level "hash" key, but the Hash property does not read it; Hash
        /// returns Hashes.Object instead.
        /// </summary>
        [DataMember(Name = KeyHash)]
        protected string _hash;

        [DataMember(Name = KeyPlural)]
        protected string _plural;

        [DataMember(Name = KeySingular)]
        protected string _singular;

        [DataMember(Name = KeyName)]
        protected string _name;

        [DataMember(Name = KeyAlias)]
        protected string _alias;

        /// <summary>
        /// Icon URL from the "image" key; exposed as IconURL and used to build IconFileName.
        /// </summary>
        [DataMember(Name = KeyImage)]
        protected string _image;

        /// <summary>
        /// Script text from "visibility_rule", kept as received and not evaluated here.
        /// </summary>
        [DataMember(Name = KeyVisibleRule)]
        protected string _jsVisibilityRule;

        [DataMember(Name = KeyAccessScript)]
        protected string _accessScript;

        /// <summary>
        /// Nullable, so a missing "order" key stays null in the field; Order still reports it as 0.
        /// </summary>
        [DataMember(Name = KeyOrder)]
        protected int? _order;

        [DataMember(Name = KeySystem)]
        protected bool _system;

        /// <summary>
        /// Stays null when the payload has no "hashes" key, until the first read of Hashes creates
        /// an empty one.
        /// </summary>
        [DataMember(Name = KeyHashes)]
        protected ListHash _hashes;

        /// <summary>
        /// Not a data member; only derived code can change it, through this protected field.
        /// </summary>
        protected CustomObjectStatuses _status;

        /// <value>
        /// Unique identifier
        /// </value>
        public int Id
        {
            get { return _id; }
            // Assignable, unlike most properties here; changing it also changes the name
            // IconFileName builds.
            set { _id = value; }
        }

        /// <value>
        /// Unique identification
        /// </value>
        public string Hash
        {
            get
            {
                // Reads the "object" entry of the nested hashes, not _hash. With no hashes block,
                // the lazy Hashes supplies an empty ListHash and this returns an empty string.
                return Hashes.Object;
            }

            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <value>
        /// Plural
        /// </value>
        public string Plural
        {
            get { return _plural; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <value>
        /// Symbol url
        /// </value>
        public string IconURL
        {
            get { return _image; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <value>
        /// File name for Symbol Url
        /// </value>
        public string IconFileName
        {
            // Prefixes the file-name part of the URL with the id: Id 12 and a URL whose last
            // segment is car.png give "12_car.png". The prefix keeps names distinct between
            // objects that share an icon file name. A null URL gives "12_", since Path.GetFileName
            // returns null for null.
            get { return $"{Id}_{Path.GetFileName(IconURL)}"; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <value>
        /// Singular
        /// </value>
        public string Singular
        {
            get { return _singular; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <value>
        /// JS visibility rule
        /// </value>
        public string JsVisibilityRule
        {
            get { return _jsVisibilityRule; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Raw script text from "access_script"; nothing here evaluates it.
        /// </summary>
        public string AccessScript
        {
            get { return _accessScript; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <value>
        /// Order
        /// </value>
        public int Order
        {
            // A missing order reads as 0, the same as an explicit 0.
            get { return _order.GetValueOrDefault(); }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// List hashes
        /// </summary>
        public ListHash Hashes
        {
            get
            {
                // Creates and stores an empty ListHash on first read, so later reads return the
                // same instance and callers need no null check.
                return _hashes ?? (_hashes = new ListHash());
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            // Assignable like Id; the assigned value is what serialization writes under "name".
            set { _name = value; }
        }

        /// <summary>
        /// Alias
        /// </summary>
        public string Alias
        {
            get { return _alias; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// System
        /// </summary>
        public bool System
        {
            // From the "system" key; false when the key is absent.
            get { return _system; }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public CustomObjectStatuses Status
        {
            get
            {
                return _status;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Holds the nested "hashes" object, with one hash string per key. Every getter turns a
        /// missing or null value into an empty string, so an absent hash and an empty one read the
        /// same.
        /// </summary>
        [DataContract]
        public class ListHash
        {
            private const string KeyObject = "object";
            private const string KeyViews = "views";
            private const string KeyForms = "forms";
            private const string KeyFields = "fields";
            private const string KeyUiRules = "ui_rules";
            private const string KeyPermissions = "permissions";
            private const string KeyLayouts = "layouts";
            private const string KeyActions = "actions";
            private const string KeyTranslations = "translations";
            private const string KeyArticles = "articles";
            private const string KeyAppearances = "appearances";
            private const string KeyFilters = "filters";

            /// <summary>
            /// The fields are private and set only by deserialization; the containing class cannot
            /// write them either.
            /// </summary>
            [DataMember(Name = KeyObject)]
            private string _object;

            [DataMember(Name = KeyViews)]
            private string _views;

            [DataMember(Name = KeyForms)]
            private string _forms;

            [DataMember(Name = KeyFields)]
            private string _fields;

            [DataMember(Name = KeyUiRules)]
            private string _uiRules;

            [DataMember(Name = KeyPermissions)]
            private string _permissions;

            [DataMember(Name = KeyLayouts)]
            private string _layouts;

            [DataMember(Name = KeyActions)]
            private string _actions;

            [DataMember(Name = KeyTranslations)]
            private string _translations;

            [DataMember(Name = KeyArticles)]
            private string _articles;

            [DataMember(Name = KeyAppearances)]
            private string _appearances;

            [DataMember(Name = KeyFilters)]
            private string _filters;

            public string Object
            {
                get
                {
                    // CustomObject.Hash reads this value.
                    return _object ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Views
            {
                get
                {
                    return _views ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Forms
            {
                get
                {
                    return _forms ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Fields
            {
                get
                {
                    return _fields ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string UiRules
            {
                get
                {
                    return _uiRules ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Permissions
            {
                get
                {
                    return _permissions ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Layouts
            {
                get
                {
                    return _layouts ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Actions
            {
                get
                {
                    return _actions ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Translations
            {
                get
                {
                    return _translations ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Articles
            {
                get
                {
                    return _articles ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Appearances
            {
                get
                {
                    return _appearances ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }

            public string Filters
            {
                get
                {
                    return _filters ?? string.Empty;
                }

                set
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
