/*
 * Deletes one or several attachments of a custom object instance on a background task after
 * checking permissions. Each call rebuilds the JavaScript environment for the given object id and
 * loads its permission entries, syncing them from the server when none are stored. Both are kept
 * in shared fields that IsDeleteAttachmentPermitted then reads. When deletion is allowed, the
 * controller deletes each attachment, and each successful one is removed from the matching form
 * item's local list after that list is snapshotted into OldFieldAttachments. The outcome is
 * reported through ShowMessage, DeleteAttachmentEvent and FieldAttachmentsChangeEvent, and an
 * exception in the task is handled by an OnlyOnFaulted continuation that reports InternalError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Exceptions;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard
{
    public class CustomObjectDeleteAttachmentOperation : ICustomObjectDeleteAttachmentOperation
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectDeleteAttachmentOperation>();
        /// <summary>
        /// Result id used when the delete is refused before any request is made.
        /// </summary>
        private const int FakeId = -1;

        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomPermissionController _customPermissionController;
        protected readonly IL10NProvider _l10NProvider;
        private readonly ICustomObjectFormPresenterData _formPresenterData;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        /// <summary>
        /// Rule evaluator, first built in the constructor without an object id and rebuilt in each
        /// call with the coId; like _permissions it is overwritten by each background task, so the
        /// permission check reads whatever the latest call stored.
        /// </summary>
        private IJsEnvironment _js;

        private IList<CustomPermission> _permissions;

        public CustomObjectDeleteAttachmentOperation(ICustomInstanceController customInstanceController
            , ICustomPermissionController customPermissionController
            , IL10NProvider l10NProvider
            , ICustomObjectFormPresenterData formPresenterData
            , IJsEnvironmentBuilder jsEnvironmentBuilder
            , IInternetConnectionChecker internetConnectionChecker)
        {
            _customInstanceController = customInstanceController;
            _customPermissionController = customPermissionController;
            _l10NProvider = l10NProvider;
            _formPresenterData = formPresenterData;
            _internetConnectionChecker = internetConnectionChecker;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;

            var config = jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetUiType("form");

            _js = jsEnvironmentBuilder.Build(config);
        }

        /// <summary>
        /// DeleteAttachmentEvent carries the final status, including Forbidden and InternalError;
        /// FieldAttachmentsChangeEvent carries the field id whose local list changed.
        /// </summary>
        public event EventHandler<Statuses.ResourceAccess> DeleteAttachmentEvent;
        public event EventHandler<IntEventArgs> FieldAttachmentsChangeEvent;

        /// <summary>
        /// These callbacks have no default value, so every use goes through a null-conditional
        /// invoke.
        /// </summary>
        public Action ShowSpinner { get; set; }
        public Action HideSpinner { get; set; }
        public Action<string> ShowMessage { get; set; }

        #region Public methods

        public void DeleteAttachment(int id, int coId, int ciId)
        {
            ShowSpinner?.Invoke();

            Task.Factory.StartNew(() =>
            {
                var config = _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(coId)
                .SetUiType("form");

                _js = _jsEnvironmentBuilder.Build(config);
                // Loaded before the permission check so that HasPermissionByName evaluates the
                // rules for this object.
                _permissions = GetPermissionsBy(coId);

                // Stays 0 when the instance, its attachment list or the attachment with this id
                // cannot be found.
                int fieldId = 0;
                ResourceOperationResult result;
                if (!IsDeleteAttachmentPermitted)
                {
                    Logger.Debug($"Deleting attachment is not permitted for coId {coId}");
                    result = new ResourceOperationResult(FakeId, Statuses.ResourceAccess.Forbidden, _l10NProvider.GetStringFor("deleting_attachment_not_permitted", "Deleting attachment is not permitted"));
                }
                else
                {
                    var objInstance = _customInstanceController.GetInstanceBy(coId, ciId);
                    if (objInstance != null)
                    {
                        if (objInstance.Attachments?.Count > 0)
                        {
                            var attachment = objInstance.Attachments.FirstOrDefault(x => x.Id == id);
                            fieldId = attachment?.FieldId ?? 0;
                        }
                    }

                    Logger.Debug($"Deleting attachment is permitted for coId {coId}");
                    result = _customInstanceController.DeleteAttachmentSync(id, coId, ciId);
                }

                // Hides the spinner and shows the message before the event is raised, so
                // subscribers run after the spinner is already hidden.
                ConstructAndShowMessage(result);
                RaiseDeleteAttachmentEvent(result.Status);

                if (result.Status == Statuses.ResourceAccess.Ok
                    || result.Status == Statuses.ResourceAccess.Created
                    || result.Status == Statuses.ResourceAccess.Accepted)
                {
                    // The attachment's FieldId is matched against the form item's Id; when no item
                    // matches, no local list changes but the change event below is still raised.
                    var field = _formPresenterData.FormItems.FirstOrDefault(x => x.Id == fieldId);
                    if (field != null)
                    {
                        // Copied with ToList, so the snapshot is a separate list that the
                        // following Remove does not alter.
                        field.OldFieldAttachments = field.FieldAttachments.ToList();
                        RemoveAttachmentFromFieldItem(id, field);
                    }
                    RaiseFieldAttachmentsChangeEvent(fieldId);
                }
            }).ContinueWith(t =>
            {
                // Runs only if the task threw: the localized error is followed by a space and the
                // base exception's message, and subscribers receive InternalError.
                var error = t.Exception?.GetBaseException().Message;
                Logger.Debug($"Deleting attachment failed for coId {coId}: {error}");
                HideSpinner?.Invoke();
                ShowMessage?.Invoke(_l10NProvider.GetStringFor("error", "Error!") + " " + error);
                RaiseDeleteAttachmentEvent(Statuses.ResourceAccess.InternalError);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Batch variant with one permission check for the whole list, then one instance lookup and
        /// one delete per id in list order. result starts as Ok with the first id and is replaced
        /// only by a failing delete, so the last failure wins. With an empty list no request is
        /// made, and the success message and a change event with field id 0 follow.
        /// </summary>
        public void DeleteAttachments(IList<int> ids, int coId, int ciId)
        {
            ShowSpinner?.Invoke();

            Task.Factory.StartNew(() =>
            {
                var config = _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(coId)
                .SetUiType("form");

                _js = _jsEnvironmentBuilder.Build(config);
                _permissions = GetPermissionsBy(coId);

                var result = new ResourceOperationResult(ids.FirstOrDefault(), Statuses.ResourceAccess.Ok, "");
                var fieldId = 0;
                var anyDeleted = false;

                if (!IsDeleteAttachmentPermitted)
                {
                    Logger.Debug($"Deleting attachment is not permitted for coId {coId}");
                    result = new ResourceOperationResult(FakeId, Statuses.ResourceAccess.Forbidden, _l10NProvider.GetStringFor("deleting_attachment_not_permitted", "Deleting attachment is not permitted"));
                }
                else
                {
                    foreach (var id in ids)
                    {
                        // fieldId is only reassigned when the instance has attachments, otherwise
                        // it keeps the previous id's value; after the loop it holds the last id's
                        // value, which the change event reports.
                        var objInstance = _customInstanceController.GetInstanceBy(coId, ciId);
                        if (objInstance != null)
                        {
                            if (objInstance.Attachments?.Count > 0)
                            {
                                var attachment1 = objInstance.Attachments.FirstOrDefault(x => x.Id == id);
                                fieldId = attachment1?.FieldId ?? 0;
                            }
                        }

                        Logger.Debug($"Deleting attachment is permitted for coId {coId}");
                        var resultOp = _customInstanceController.DeleteAttachmentSync(id, coId, ciId);

                        if (resultOp.Status != Statuses.ResourceAccess.Ok
                            && resultOp.Status != Statuses.ResourceAccess.Accepted
                            && resultOp.Status != Statuses.ResourceAccess.Created)
                        {
                            result = resultOp;
                        }
                        else
                        {
                            // Local copy so the lambda captures this iteration's value instead of
                            // the outer variable that is reassigned on every pass.
                            var fieldIdCopy = fieldId;
                            var field = _formPresenterData.FormItems.FirstOrDefault(x => x.Id == fieldIdCopy);
                            if (field != null)
                            {
                                field.OldFieldAttachments = field.FieldAttachments.ToList();
                                RemoveAttachmentFromFieldItem(id, field);
                                // Set only when a matching form item exists, not merely when the
                                // server delete succeeded.
                                anyDeleted = true;
                            }
                        }
                    }
                }

                // Example: ids [5, 7] where 5 succeeds and 7 returns Forbidden end with result
                // Forbidden, an error message and DeleteAttachmentEvent(Forbidden), while the
                // change event still fires because anyDeleted is true.
                ConstructAndShowMessage(result);
                RaiseDeleteAttachmentEvent(result.Status);

                if (result.Status == Statuses.ResourceAccess.Ok
                    || result.Status == Statuses.ResourceAccess.Created
                    || result.Status == Statuses.ResourceAccess.Accepted
                    || anyDeleted)
                {
                    // Also raised when some deletes failed but earlier successes already
                    // changed local lists.
                    RaiseFieldAttachmentsChangeEvent(fieldId);
                }
            }).ContinueWith(t =>
            {
                var error = t.Exception?.GetBaseException().Message;
                Logger.Debug($"Deleting attachments failed for coId {coId}: {error}");
                HideSpinner?.Invoke();
                ShowMessage?.Invoke(_l10NProvider.GetStringFor("error", "Error!") + " " + error);
                RaiseDeleteAttachmentEvent(Statuses.ResourceAccess.InternalError);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Reads the stored permissions for the object; when none exist it syncs once from the
        /// server and reads again, and that second read may still be empty.
        /// </summary>
        private IList<CustomPermission> GetPermissionsBy(int coId)
        {
            var permissions = _customPermissionController.GetEntriesBy(coId);
            if (permissions.Count == 0)
            {
                _customPermissionController.SyncForCoBySync(coId);
                permissions = _customPermissionController.GetEntriesBy(coId);
            }

            return permissions;
        }

        /// <summary>
        /// Online, only the delete-attachment rule must pass; offline, the update rule must pass as
        /// well. Any connection status other than Offline counts as online.
        /// </summary>
        private bool IsDeleteAttachmentPermitted => IsInternetConnectionAvailable ? HasPermissionByName(PermissionNames.DELETE_ATTACHMENT.GetDescription()) : HasPermissionByName(PermissionNames.UPDATE.GetDescription()) && HasPermissionByName(PermissionNames.DELETE_ATTACHMENT.GetDescription());
        private bool IsInternetConnectionAvailable => _internetConnectionChecker.RemoteHostStatus() != NetworkConnectionStatuses.Offline;

        private bool HasPermissionByName(string name)
        {
            // An action with no stored entry, or no loaded list at all, counts as granted;
            // otherwise the entry's Rule is evaluated by the JavaScript environment with both
            // flags false.
            var permission = _permissions?.FirstOrDefault(x => x.Action == name);
            return permission == null || _js.CalculateFunction(permission.Rule, false, false);
        }

        private void ConstructAndShowMessage(ResourceOperationResult result)
        {
            var message = _l10NProvider.GetStringFor("attachment_was_deleted", "Attachment was deleted");

            // Statuses other than Ok and Created produce the localized error, a space and the
            // result's error text; for example, the Forbidden result from the permission check
            // yields "Error! Deleting attachment is not permitted".
            if (result.Status != Statuses.ResourceAccess.Ok && result.Status != Statuses.ResourceAccess.Created)
            {
                message = _l10NProvider.GetStringFor("error", "Error!") + " " + result.ErrorMessage;
            }

            // InternalError replaces the error text built above with the localized offline notice.
            if (result.Status == Statuses.ResourceAccess.InternalError)
            {
                message = _l10NProvider.GetStringFor("not_available_in_offline", "not available in offline");
            }

            // On the normal path the spinner is hidden here; the faulted continuation hides it
            // itself.
            HideSpinner?.Invoke();
            ShowMessage?.Invoke(message);
        }

        private void RaiseDeleteAttachmentEvent(Statuses.ResourceAccess args)
        {
            DeleteAttachmentEvent?.Invoke(this, args);
        }
        
        private void RaiseFieldAttachmentsChangeEvent(int fieldId)
        {
            FieldAttachmentsChangeEvent?.Invoke(this, new IntEventArgs(fieldId));
        }

        /// <summary>
        /// Does nothing when the field holds no attachment with that id, so a server-side delete of
        /// an attachment missing locally leaves the list unchanged.
        /// </summary>
        private void RemoveAttachmentFromFieldItem(int attachmentId, ICustomObjectFormAdapterItem field)
        {
            var foundAttachment = field.FieldAttachments.FirstOrDefault(x => x.Id == attachmentId);
            if (foundAttachment == null)
                return;

            Logger.Debug("RemoveAttachmentFromFieldItem " + GetAttachmentName(foundAttachment));
            field.FieldAttachments.Remove(foundAttachment);
        }

        /// <summary>
        /// Prefers the file name from the local path, then from the server path, else returns
        /// empty; used only in the debug log.
        /// </summary>
        string GetAttachmentName(CustomAttachmentPicture attachment)
        {
            if (!string.IsNullOrEmpty(attachment.LocalAbsolutePath))
            {
                return Path.GetFileName(attachment.LocalAbsolutePath);
            }

            if (!string.IsNullOrEmpty(attachment.ServerRelativePath))
            {
                return Path.GetFileName(attachment.ServerRelativePath);
            }

            return string.Empty;
        }
        #endregion
    }
}
