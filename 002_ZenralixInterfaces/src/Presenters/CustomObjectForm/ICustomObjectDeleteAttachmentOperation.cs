/*
 * Deletes one attachment or a list of ids within a coId and ciId. It has spinner and message
 * callbacks. DeleteAttachmentEvent carries ResourceAccess, and FieldAttachmentsChangeEvent carries
 * an int.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
    public interface ICustomObjectDeleteAttachmentOperation
    {
        Action ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowMessage { get; set; }
        event EventHandler<ResourceAccess> DeleteAttachmentEvent;
		event EventHandler<IntEventArgs> FieldAttachmentsChangeEvent;

		void DeleteAttachment(int id, int coId, int ciId);
        void DeleteAttachments(IList<int> ids, int coId, int ciId);
    }
}
