/*
 * A related item of a form, with the same id, view, field, name and condition members as a
 * reference-to-list entry. Values come in through protected data-member fields and go out through
 * properties whose setters throw InvalidOperationException.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans
{
    [DataContract]
    public class CustomFormRelatedItem
    {
        /// <summary>
        /// The key names are protected constants, so subclasses can bind their own members to the
        /// same JSON keys.
        /// </summary>
        protected const string KeyId = "id";
        protected const string KeyCoId = "co_id";
        protected const string KeyViewId = "view_id";
        protected const string KeyViewName = "view_name";
        protected const string KeyName = "name";
        protected const string KeyCondition = "condition";
        protected const string KeyFieldId = "field_id";

        /// <summary>
        /// Id is the only 64-bit identifier; CoId, ViewId and FieldId are 32-bit.
        /// </summary>
        [DataMember(Name = KeyId)]
        protected long _id;

        [DataMember(Name = KeyCoId)]
        protected int _coId;

        [DataMember(Name = KeyViewId)]
        protected int _viewId;

        [DataMember(Name = KeyFieldId)]
        protected int _fieldId;

        /// <summary>
        /// Carries no DataMember attribute, so a deserialized item reports Count 0 unless this
        /// class or a subclass assigns it.
        /// </summary>
        protected int _count;

        [DataMember(Name = KeyViewName)]
        protected string? _viewName;

        [DataMember(Name = KeyName)]
        protected string? _name;

        [DataMember(Name = KeyCondition)]
        protected string? _condition;


        #region Properties

        public long Id
        {
            get => _id;
            set => throw new System.InvalidOperationException();
        }

        public int CoId
        {
            get => _coId;
            set => throw new System.InvalidOperationException();
        }

        public int ViewId
        {
            get => _viewId;
            set => throw new System.InvalidOperationException();
        }

        public int FieldId
        {
            get => _fieldId;
            set => throw new System.InvalidOperationException();
        }

        public int Count
        {
            get => _count;
            set => throw new System.InvalidOperationException();
        }

        public string? ViewName
        {
            get => _viewName;
            set => throw new System.InvalidOperationException();
        }

        public string? Name
        {
            get => _name;
            set => throw new System.InvalidOperationException();
        }

        /// <summary>
        /// On first read, a null condition is replaced by "true" and written back to the field; a
        /// stored "x &gt; 1" is returned unchanged.
        /// </summary>
        public string? Condition
        {
            get => _condition ??= "true";
            set => throw new System.InvalidOperationException();
        }

        #endregion
    }
}
