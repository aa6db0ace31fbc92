/*
 * Read-only view of one form field for an adapter: its id, name, shown value and type, flags for
 * how it renders, its attachments, comments and actions, and help article links. A few flags and
 * OldFieldAttachments are settable, so callers can adjust them after the item is built.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public interface ICustomObjectFormAdapterItem
    {
        int FieldId { get; }
        string FieldName { get; }
        string FieldVisibleValue { get; }
        CustomFieldType FieldType { get; }
        /// <summary>
        /// Typed as object, so callers must cast it according to FieldType.
        /// </summary>
        object FieldSubType { get; }
        bool IsComment { get; }
        bool IsPhoto { get; }
        bool IsVideo { get; }
        bool IsBarcode { get; }
        IList<CustomAttachmentPicture> FieldAttachments { get; }
        /// <summary>
        /// Settable, unlike FieldAttachments, so a second attachment list can be kept beside the
        /// current one.
        /// </summary>
        IList<CustomAttachmentPicture> OldFieldAttachments { get; set; }
        IList<CustomCommentItem> FieldComments { get; }
        IList<CustomActionPresenterItem> FieldActions { get; }
        bool IsEnabled { get; }
        bool IsRequired { get; set; }
        bool IsSignature { get; set; }
        string COName { get; }
        int CiId { get; }
        bool IsOnlyDate { get; set; }
        bool HasHelpArticle { get; }
        int HelpArticleId { get; }
    }
}
