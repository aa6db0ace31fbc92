 /*
  * Deletes a custom object instance for a form, while the host assigns delegates that handle all
  * presentation. DeleteFormWithConfirm hands DeleteForm to ShowConfirmDialog as its callback, so a
  * confirmed delete uses the localized start and success messages. The delete runs on a task: the
  * controller's synchronous result is turned into a status and a message, and the spinner is
  * hidden before ShowDeleteOperationResult reports them. ShowSpinner and HideSpinner default to
  * no-op actions, but ShowConfirmDialog and ShowDeleteOperationResult have no default and must be
  * assigned before use. CancelLocalInstance discards local attachments and then either calls
  * DeleteNotSyncInstance or resyncs the instance.
  */
 using System;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard
{
    /// <inheritdoc />
    public class CustomObjectFormDeleteOperation : ICustomObjectFormDeleteOperation
    {
        /// <summary>
        /// A single static logger is shared by every instance of this class.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectFormDeleteOperation>();
        private readonly ICustomInstanceController _customInstanceController;
        private readonly IL10NProvider _l10NProvider;
        private readonly IRemoteSettingsController _remoteSettingsController;

        /// <inheritdoc />
        public Action<string> ShowSpinner  { get; set; }  = ActionStub.NullAction;

        /// <inheritdoc />
        public Action HideSpinner  { get; set; }  = ActionStub.NullAction;

        /// <inheritdoc />
        public CustomObjectFormDeleteOperation(
                ICustomInstanceController customInstanceController,
                IL10NProvider l10NProvider, 
                IRemoteSettingsController remoteSettingsController)
        {
            _customInstanceController = customInstanceController;
            _l10NProvider = l10NProvider;
            _remoteSettingsController = remoteSettingsController;
        }

        /// <inheritdoc />
        public Action<DeleteOperationStatus, string> ShowDeleteOperationResult { get; set; }

        /// <inheritdoc />
        public Action<int, int, Action<int, int>> ShowConfirmDialog { get; set; }

        /// <inheritdoc />
        public void DeleteFormWithConfirm(int coId, int ciId)
        {
            Logger.Debug($"{nameof(DeleteFormWithConfirm)}(coId:{coId}, ciId:{ciId}) start");
            // DeleteForm is passed as a method group matching Action<int, int>, so the
            // two-argument overload runs after confirmation and uses the default localized
            // messages.
            ShowConfirmDialog(coId, ciId, DeleteForm);
        }

        /// <inheritdoc />
        public void DeleteForm(int coId, int ciId) =>
                DeleteForm(coId, ciId, _l10NProvider.GetStringFor("start_delete", "Start delete"), 
                                        _l10NProvider.GetStringFor("delete_successful", "The record was successfully deleted"));

        /// <inheritdoc />
        public void DeleteForm(int coId, int ciId, string startOperationMessage, string successResultMessage) =>
                Task.Factory.StartNew(() =>
                {
                    // This body runs inside Task.Factory.StartNew and the method returns void, so
                    // the caller neither waits for the task nor sees its outcome.
                    ShowSpinner(startOperationMessage);
                    try
                    {
                    var result = _customInstanceController.DeleteInstanceSync(coId, ciId);
                    // AccessDelivered gives Ok and successResultMessage, and
                    // AccessImpossibleButWillBeSoon gives ConnectionError and the
                    // will-be-submitted message; the check below turns every other status into
                    // Error.
                    var operationStatus = result.Status == ResourceAccess.AccessDelivered ? DeleteOperationStatus.Ok : DeleteOperationStatus.ConnectionError;
                    var internetConnectionError = _l10NProvider.GetStringFor("internet_connection_error_re_establish", "Internet connection error. Information will be submitted when Internet connection re-establish");
                    var messageToShow = result.Status == ResourceAccess.AccessDelivered ? successResultMessage : internetConnectionError;
                    if (result.Status != ResourceAccess.AccessDelivered && result.Status != ResourceAccess.AccessImpossibleButWillBeSoon)
                    {
                        // The controller's own error text is preferred, and the localized
                        // try-again message is used only when that text is null.
                        messageToShow =  result?.ErrorMessage 
                                   ?? _l10NProvider.GetStringFor("internet_connection_error_try_again",
                                       "Internet connection error, please try again");
                        operationStatus = DeleteOperationStatus.Error;
                    }
                    // The spinner is hidden before the result is shown, both here and in the
                    // exception path.
                    HideSpinner();
                    ShowDeleteOperationResult(operationStatus, messageToShow);
                    }
                    catch (Exception ex)
                    {
                        // An exception from the controller or the localization lookup is logged at
                        // Debug and shown to the user as Error with the try-again message.
                        Logger.Debug($"{nameof(DeleteForm)}(coId:{coId}, ciId:{ciId}) throws error: {ex.Message} {ex.StackTrace}", ex);
                        HideSpinner();
                        ShowDeleteOperationResult(DeleteOperationStatus.Error,
                                _l10NProvider.GetStringFor("internet_connection_error_try_again", "Internet connection error, please try again"));
                    }
                    return;
                });

        /// <inheritdoc />
        public void CancelLocalInstance(int coId, int ciId)
        {
            // Attachments are removed before either branch, so they are gone even if the later
            // step fails.
            _customInstanceController.DeleteLocalAttachments(coId, ciId);
            // A negative id takes the DeleteNotSyncInstance path instead of a server sync.
            if (ciId < 0)
            {
                DeleteNotSyncInstance(coId, ciId);
                return;
            }
            // Otherwise only this id is resynced for the object, using the packet size from remote
            // settings.
            _customInstanceController.SyncInstancesFor(ciId.ToList(), coId, GetRecordsLimit());
        }

        private int GetRecordsLimit()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            // The limit falls back to 15 when the settings or the limit value are null.
            return remoteSettings?.CoLimitRecordsForSinglePacket ?? 15;
        }

        private void DeleteNotSyncInstance(int coId, int ciId)
        {
            try
            {
                _customInstanceController.DeleteNotSyncInstance(coId, ciId);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so CancelLocalInstance returns normally and its
                // callers get no sign that the delete failed.
                Logger.Debug($"DeleteNotSyncInstance(coId = {coId}, ciId = {ciId}) throws error: {ex.Message} {ex.StackTrace}", ex);
            }
        }
    }
}
