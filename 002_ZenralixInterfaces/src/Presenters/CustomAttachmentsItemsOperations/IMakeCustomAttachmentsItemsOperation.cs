/*
 * Builds and manages attachment items for a custom instance. Permission flags tell the view which
 * actions to offer, and loading, message and refresh callbacks are set-only. InitEnvironment takes
 * a JS environment. Items come from either the whole instance or one field filtered by attachment
 * type, and downloads and file names use the same coId and ciId pair.
 */
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations
{
	public interface IMakeCustomAttachmentsItemsOperation
	{
		bool IsViewAttachmentPermitted { get; }
		bool IsCreateAttachmentPermitted { get; }
		bool IsCreatePhotoPermitted { get; }
		bool IsUpdateAttachmentPermitted { get; }
		bool IsDeleteAttachmentPermitted { get; }

		/// <summary>
		/// These callbacks have setters only, so implementations store them but cannot hand them
		/// back.
		/// </summary>
		Action StartLoading { set; }
		Action<string> UpdateLoadingMessage { set; }
		Action StopLoading { set; }
		Action<string, string> ShowMessage { set; }		
		Action NeedUpdate { set; }

		void InitEnvironment(IJsEnvironment js);
		IList<CustomAttachmentItem> MakeAttachmentItems(int coId, int ciId);
		/// <summary>
		/// The field-level overload adds a field id and AttachmentsType filter. Its isFileField and
		/// isSignature flags default to false.
		/// </summary>
		IList<CustomAttachmentItem> MakeAttachmentItems(int coId, int ciId, int fieldId, AttachmentsType types, bool isFileField = false, bool isSignature = false);
		void DownloadAttachmentFile(int id, int coId, int ciId);
		string ConstructFileName(int coId, int ciId, int fieldId);
	}

}
