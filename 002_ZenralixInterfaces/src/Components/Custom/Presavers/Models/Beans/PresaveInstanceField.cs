using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans
{
    /// <summary>
    /// One field's editable state inside a pre-save snapshot, with script text for recomputing the
    /// enabled, required and visible flags.
    /// </summary>
    public class PresaveInstanceField
    {
        /// <summary>
        /// Field id
        /// </summary>
        public int FieldId { get; set; }

        /// <summary>
        /// Field alias
        /// </summary>
        public string FieldName { get; set; }

        ///<summary>
        /// Initial alias of the field from which the revaluation was initiated (Additional field to FieldName)
        /// </summary>
        public string InitialFieldName { get; set; }

        /// <summary>
        /// Field value
        /// </summary>
        public string FieldValue { get; set; }

        /// <summary>
        /// Field string value
        /// </summary>
        public string FieldVisibleValue { get; set; }

        /// <summary>
        /// Field string values array
        /// </summary>
        public IList<string> FieldVisibleValues { get; set; }

        /// <summary>
        /// Field type
        /// </summary>
        public CustomFieldType FieldType { get; set; }

        /// <summary>
        /// Field sub type
        /// </summary>
        public object FieldSubType { get; set; }

        /// <summary>
        /// Show time or completely hide it
        /// </summary>
        public bool IsOnlyDate { get; set; }

        /// <summary>
        /// List field elements
        /// </summary>
        public IList<string>? Options { get; set; }

        /// <summary>
        /// Has comments
        /// </summary>
        public bool IsComment { get; set; }

        /// <summary>
        /// Has photos
        /// </summary>
        public bool IsPhoto { get; set; }

        /// <summary>
        /// Has videos
        /// </summary>
        public bool IsVideo { get; set; }

        /// <summary>
        /// Has barcodes
        /// </summary>
        public bool IsBarcode { get; set; }

        /// <summary>
        /// Has signatures
        /// </summary>
        public bool IsSignature { get; set; }

        ///<summary>
        /// Enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        ///<summary>
        /// Required
        /// </summary>
        public bool IsRequired { get; set; }

        ///<summary>
        /// Visible
        /// </summary>
        public bool IsVisible { get; set; }

        ///<summary>
        /// Script for calculating "Enabled"
        /// </summary>
        public string EnabledScript { get; set; }

        ///<summary>
        /// Script for calculating "Required"
        /// </summary>
        public string RequiredScript { get; set; }

        ///<summary>
        /// Script for calculating "Visible"
        /// </summary>
        public string VisibleScript { get; set; }

        /// <summary>
        /// Attachments changed
        /// </summary>
        public bool IsAttachmentChanged { get; set; }

        /// <summary>
        /// Attachment sharing
        /// </summary>
        public bool IsAttachmentEnabled { get; set; }

        /// <summary>
        /// Comment share
        /// </summary>
        public bool IsCommentEnabled { get; set; }
    }
}
