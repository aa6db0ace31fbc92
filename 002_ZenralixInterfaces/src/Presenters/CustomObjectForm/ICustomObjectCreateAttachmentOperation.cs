/*
 * Creates, updates and resends attachments for form fields. Spinner and message callbacks are set
 * by the view. CreateAttachmentEvent and UpdateAttachmentEvent carry ResourceAccess, while
 * FieldAttachmentsChangeEvent carries an int. The CreateAttachment overloads differ in how the
 * target is named: a field item, a field id, or an explicit coId and ciId.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using System;
using System.Collections.Generic;
using FileInfo = Zenralix.Interfaces.Presenters.PresenterItems.Beans.FileInfo;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
    public interface ICustomObjectCreateAttachmentOperation
    {
        Action ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowMessage { get; set; }
        event EventHandler<ResourceAccess> CreateAttachmentEvent;
        event EventHandler<ResourceAccess> UpdateAttachmentEvent;
        event EventHandler<IntEventArgs> FieldAttachmentsChangeEvent;

        /// <summary>
        /// Location defaults to zero for longitude, latitude and altitude. createdAt defaults to
        /// default(DateTime), which is DateTime.MinValue, and createdBy to null.
        /// </summary>
        void CreateAttachment(FileInfo file, ICustomObjectFormAdapterItem field, double longitude = 0, double latitude = 0, double altitude = 0, DateTime createdAt = default(DateTime), string createdBy = null);
        void CreateAttachment(FileInfo file, int fieldId, double longitude = 0, double latitude = 0, double altitude = 0, DateTime createdAt = default(DateTime), string createdBy = null);
        /// <summary>
        /// fieldId defaults to 0, and no location or author data is passed.
        /// </summary>
        void CreateAttachment(FileInfo file, int fieldId = 0);
        void CreateAttachment(int coId, int ciId, FileInfo fileInfo);
        /// <summary>
        /// isFileType defaults to false, and fieldId defaults to 0 as in the single-file overload.
        /// </summary>
        void CreateAttachments(IList<FileInfo> files, int fieldId = 0, bool isFileType = false);
        /// <summary>
        /// Takes a completion Action for this single attachment instead of relying only on the
        /// events.
        /// </summary>
        void CreateAttachment(FileInfo file, int fieldId, Action OnCompleteAttach);
        void UpdateAttachments(IList<FileInfo> files, int coId, int ciId);
        void ResendAttachment(int id);
    }
}
