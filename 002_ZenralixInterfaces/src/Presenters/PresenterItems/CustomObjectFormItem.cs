/*
 * Holds one field of a custom-object form and exposes it twice: as PascalCase properties for
 * presenter code and as camelCase members for the JavaScript field interface. Most camelCase
 * members forward to a PascalCase property, so both names share one state. value instead converts
 * between the stored string FieldValue and a typed object through CoTypeConverter, using the field
 * type, subtype and multiselect flag. The first non-empty name is remembered so that name can fall
 * back to it.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Converters;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    [DataContract]
    public class CustomObjectFormItem : ICustomObjectFormAdapterItem, IJsFieldData, IAutocompleteDynamicParam
    {
        /// <summary>
        /// The first non-empty name assigned through FieldName or InitialFieldName. Neither setter
        /// replaces it once it is set.
        /// </summary>
        private string _initialName;
        private string _fieldName;

        public CustomObjectFormItem()
        {
        }

        /// <summary>
        /// Read-only aliases of FieldId and FieldValue for the adapter interface.
        /// </summary>
        public int Id => FieldId;
        public string FieldAlias { get; set; }
        public string Value => FieldValue;

        public int FieldId { get; set; }

        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                _fieldName = value;
                // Captures only the first non-empty name. Setting "Qty" and then "Amount" leaves
                // the initial name as "Qty".
                if (string.IsNullOrEmpty(_initialName))
                {
                    _initialName = _fieldName;
                }
            }
        }

        public string InitialFieldName
        {
            get { return _initialName; }
            set
            {
                // Ignored once a name has been captured, so setting InitialFieldName after
                // FieldName has no effect.
                if (string.IsNullOrEmpty(_initialName))
                {
                    _initialName = value;
                }
            }
        }

        private string _fieldValue;
        public string FieldValue
        {
            get => _fieldValue;
            set
            {
                // Runs on every set, even when the value is the same. Going null, then "1", then
                // "2" leaves OldValue as "1".
                OldValue = _fieldValue;
                _fieldValue = value;
            }
        }

        public string FieldVisibleValue { get; set; }

        /// <summary>
        /// The lists start empty rather than null, but they are settable, so a caller can still
        /// assign null.
        /// </summary>
        public IList<string> FieldVisibleValues { get; set; } = new List<string>();

        public IList<CustomAttachmentPicture> FieldAttachments { get; set; } = new List<CustomAttachmentPicture>();

        public IList<CustomAttachmentPicture> OldFieldAttachments { get; set; } = new List<CustomAttachmentPicture>();

        public IList<CustomCommentItem> FieldComments { get; set; } = new List<CustomCommentItem>();

        public IList<CustomActionPresenterItem> FieldActions { get; set; } = new List<CustomActionPresenterItem>();

        public CustomFieldType FieldType { get; set; }

        public object FieldSubType { get; set; }

        public bool IsComment { get; set; }

        public bool IsPhoto { get; set; }

        public bool IsVideo { get; set; }

        public bool IsBarcode { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsSignature { get; set; }

        public bool IsRequired { get; set; }

        public string COName { get; set; }

        public int InstanceId { get; set; }

        /// <summary>
        /// Read-only alias of InstanceId.
        /// </summary>
        public int CiId => InstanceId;

        public int ObjectId { get; set; }

        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public bool IsVisible { get; set; }

        public string VisibleScript { get; set; }

        public string EnabledScript { get; set; }

        public string RequiredScript { get; set; }

        public string SignatureHeader { get; set; }

        public string SignatureText { get; set; }

        public int MaxLength { get; set; }

        public string Hint { get; set; }

        public int HelpArticleId { get; set; }

        /// <summary>
        /// True for zero and for positive ids. Because HelpArticleId defaults to 0, this is true
        /// unless it is set negative, such as -1.
        /// </summary>
        public bool HasHelpArticle => HelpArticleId >= 0;

        public CustomAttachmentPicture FieldAttachment { get; set; }

        public CustomCommentItem FieldComment { get; set; }

        /// <summary>
        /// Has no initializer. options reads it without a null check, so it must be set before
        /// options is read.
        /// </summary>
        public IList<OptionItem> Options { get; set; }

        public string FieldOptions { get; set; }

        public bool Multiselect { get; set; }

        public IList<ReferenceItemData> References { get; set; }

        public bool IsAttachmentChanged { get; set; }

        public bool IsAttachmentEnabled { get; set; } = true;

        public bool IsCommentEnabled { get; set; } = true;

        public bool ShowTitle { get; set; } = true;

        public bool IsOnlyDate { get; set; }

        public int LeftPadding { get; set; }

        public string OldValue { get; private set; }

        /// <summary>
        /// From here down the lowercase members serve the JavaScript interface. Most of them
        /// forward straight to their PascalCase counterpart.
        /// </summary>
        public bool isVisible
        {
            get => IsVisible;
            set => IsVisible = value;
        }

        public string visibleScript
        {
            get => VisibleScript;
            set => VisibleScript = value;
        }

        public bool isEnabled
        {
            get => IsEnabled;
            set => IsEnabled = value;
        }

        public string enabledScript
        {
            get => EnabledScript;
            set => EnabledScript = value;
        }

        public bool isRequired
        {
            get => IsRequired;
            set => IsRequired = value;
        }

        public string requiredScript
        {
            get => RequiredScript;
            set => RequiredScript = value;
        }

        public bool isSignature
        {
            get => IsSignature;
            set => IsSignature = value;
        }

        public object value
        {
            // Reading converts the stored string into a typed value. Writing stringifies the value
            // and goes through FieldValue, so OldValue is updated as well.
            get => CoTypeConverter.ConvertBy(FieldValue, type, FieldSubType, Multiselect);
            set => FieldValue = CoTypeConverter.Stringify(type, value, FieldSubType);
        }

        public string @alias
        {
            get => FieldAlias;
            set => FieldAlias = value;
        }

        public IOptionItemWrapper[] options
        {
            get => Options.Cast<IOptionItemWrapper>().ToArray();
            // Writes are ignored, so options always reflects Options.
            set { }
        }

        public string fieldOptions
        {
            get => FieldOptions;
            set => FieldOptions = value;
        }

        public int coId
        {
            get => ObjectId;
            set => ObjectId = value;
        }

        public int ciId
        {
            get => InstanceId;
            set => InstanceId = value;
        }

        public CustomFieldType type
        {
            get => FieldType;
            set => FieldType = value;
        }

        public object subType
        {
            get => FieldSubType;
            set => FieldSubType = value;
        }

        public object visibleValue
        {
            get => FieldVisibleValue;
            // The interpolation turns null into an empty string and any other object into its
            // ToString text, so 5 becomes "5".
            set => FieldVisibleValue = $"{value}";
        }

        public int id
        {
            get => FieldId;
            set => FieldId = value;
        }

        /// <summary>
        /// Returns one file name per attachment. A null list gives an empty array, but each element
        /// must be non-null.
        /// </summary>
        public string[] attachments => (FieldAttachments ?? new List<CustomAttachmentPicture>()).Select(GetAttachmentName).ToArray();

        public string name
        {
            get => _fieldName;
            // Unlike FieldName, this setter never captures the initial name. Assigning null
            // restores it: after FieldName "Qty" and name "Amount", setting name to null gives
            // "Qty" again.
            set { _fieldName = value ?? _initialName; }
        }

        public bool isAttachmentEnabled
        {
            get => IsAttachmentEnabled;
            set => IsAttachmentEnabled = value;
        }

        public bool isCommentEnabled
        {
            get => IsCommentEnabled;
            set => IsCommentEnabled = value;
        }

        public bool isAttachmentChanged
        {
            get => IsAttachmentChanged;
            set => IsAttachmentChanged = value;
        }

        public bool multiselect
        {
            get => Multiselect;
            // Writes are ignored, so multiselect only reflects Multiselect.
            set { }
        }

        public bool ShouldSerializeValue()
        {
            // False when Value is null or empty.
            return !string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// Prefers the local file name and falls back to the server path. For example, an empty
        /// local path and "a/b/c.jpg" give "c.jpg", and when both are empty the result is an empty
        /// string.
        /// </summary>
        private static string GetAttachmentName(CustomAttachmentPicture attachment)
            => !string.IsNullOrEmpty(attachment.LocalAbsolutePath)
                ? System.IO.Path.GetFileName(attachment.LocalAbsolutePath)
                : (string.IsNullOrEmpty(attachment.ServerRelativePath)
                    ? string.Empty
                    : System.IO.Path.GetFileName(attachment.ServerRelativePath));
    }
}
