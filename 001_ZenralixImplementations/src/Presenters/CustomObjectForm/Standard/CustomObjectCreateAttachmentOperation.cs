/*
 * Creates, updates and resends custom-object attachments on background tasks, staging each file in
 * local storage before handing an AttachmentInfo to the custom instance controller. Most public
 * entry points follow the same order: show the spinner, call a private CreateRemoteAttachment or
 * UpdateRemoteAttachment helper, optionally add a CustomAttachmentPicture to the matching form
 * field, then hide the spinner, show a localized message and raise events. The helpers share
 * rules: they refuse when storing would leave less than DefaultFreeSpace bytes free, and they
 * shrink images in place. Allowed, TemporaryRead and DoNotNeedSendResource count as success
 * throughout. The spinner, message and event callbacks are mostly invoked from the worker task, so
 * their handlers run on that thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using FileInfo = Zenralix.Interfaces.Presenters.PresenterItems.Beans.FileInfo;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard
{
    /// <summary>
    /// Keeps no per-call state. Calls without explicit ids read ObjectId, InstanceId and FormItems
    /// from the shared form presenter data at the moment the background task runs, so that data
    /// must already describe the form being edited.
    /// </summary>
    public class CustomObjectCreateAttachmentOperation : ICustomObjectCreateAttachmentOperation
    {
        #region [ private fields ]

        /// <summary>
        /// Id placed in results this class builds itself: space refusals, empty files, update
        /// outcomes and batch defaults. Results returned by the controller carry their own ids.
        /// </summary>
        private const int FakeId = -1;
        /// <summary>
        /// Minimum number of bytes that must stay free after the file is stored. Example: with
        /// 60,000,000 bytes free and a 12,000,000-byte file, 48,000,000 would remain, which is
        /// below this limit, so the helper returns NotEnoughSpase before writing the origin file.
        /// </summary>
        private const int DefaultFreeSpace = 50000000; // 50 MB
        /// <summary>
        /// Ceiling for pulling a temp file into memory in the field helpers; 10,485,760 is 10 ×
        /// 1024 × 1024. Files at or above it stay on disk and are copied to the origin sub-path
        /// instead.
        /// </summary>
        private const int MaxFileSize = 10485760;// 10 MB
        /// <summary>
        /// Plays the role of MaxFileSize, but only in the coId/ciId helper. There a temp file is
        /// read into memory only when it is under 512 bytes, so most files take the copy-and-delete
        /// branch.
        /// </summary>
        private const int MaxFileSizeForRam = 512;

        /// <summary>
        /// Localized once in the constructor and reused by every free-space refusal.
        /// </summary>
        private readonly string _notEnoughFreeSpace;
        private readonly ICustomInstanceController _customInstanceController;
        private readonly IStorageManager _storageManager;
        private readonly ICustomObjectFormPresenterData _formPresenterData;
        private readonly IL10NProvider _l10NProvider;
        private readonly ILocationProvider _locationProvider;
        private readonly IUserProfileController _userProfileController;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IImageTransformDecoratorFactory _imageTransformDecoratorFactory;
        private readonly IFileTransmissionManager _fileTransmissionManager;

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectCreateAttachmentOperation>();

        #endregion [ private fields ]

        #region [ lifecycle ]

        public CustomObjectCreateAttachmentOperation(ICustomInstanceController customInstanceController, IStorageManager storageManager, ICustomObjectFormPresenterData formPresenterData,
            IL10NProvider l10NProvider, ILocationProvider locationProvider, IUserProfileController userProfileController,
            IImageTransformDecoratorFactory imageTransformDecoratorFactory, IServerTimeProviderReadOnly serverTimeProvider,
            IFileTransmissionManager fileTransmissionManager, IRemoteSettingsController remoteSettingsController)
        {
            _customInstanceController = customInstanceController;
            _storageManager = storageManager;
            _formPresenterData = formPresenterData;
            _l10NProvider = l10NProvider;
            _locationProvider = locationProvider;
            _userProfileController = userProfileController;
            _serverTimeProvider = serverTimeProvider;
            _remoteSettingsController = remoteSettingsController;
            // The message is resolved here, so a localization change after construction is not
            // picked up. The fallback text mentions video, but it is used for any file type.
            _notEnoughFreeSpace = _l10NProvider.GetStringFor("not_enough_free_space", "Can't add video. There is not enough free space to complete this operation");
            _imageTransformDecoratorFactory = imageTransformDecoratorFactory;
            _fileTransmissionManager = fileTransmissionManager;
        }

        #endregion [ lifecycle ]

        #region [ custom object create attachment ]

        /// <summary>
        /// Each callback defaults to a no-op action, so methods can invoke them without null
        /// checks. Callers replace them to drive the UI, and most methods invoke them from a worker
        /// task.
        /// </summary>
        public Action ShowSpinner { get; set; } = ActionStub.NullAction;
        public Action HideSpinner { get; set; } = ActionStub.NullAction;
        public Action<string> ShowMessage { get; set; } = ActionStub.NullAction;
        /// <summary>
        /// Every raise in this class passes ResourceAccess.Allowed, whatever the operation's
        /// outcome. The real outcome reaches the user only through ShowMessage, and only in the
        /// methods that call it.
        /// </summary>
        public event EventHandler<ResourceAccess> CreateAttachmentEvent;
        public event EventHandler<ResourceAccess> UpdateAttachmentEvent;
        /// <summary>
        /// Carries the id of the field whose attachment list should be reloaded.
        /// </summary>
        public event EventHandler<IntEventArgs> FieldAttachmentsChangeEvent;

        /// <summary>
        /// Variant for a field item the caller already holds; location, time and author come from
        /// the caller. The events fire for any outcome, and FieldAttachmentsChangeEvent fires only
        /// for positive field ids.
        /// </summary>
        public void CreateAttachment(FileInfo file, ICustomObjectFormAdapterItem field, double longitude, double latitude, double altitude,
            DateTime createdAt, string createdBy)
        {
            // The spinner is shown on the calling thread before the task starts, but it is hidden
            // from the worker thread.
            ShowSpinner.Invoke();

            Task.Factory.StartNew(() =>
            {
                var result = CreateRemoteAttachment(file, field.FieldId, longitude, latitude, altitude, createdAt, createdBy);

                // Only an exact Allowed adds the picture here. Unlike the fieldId overloads,
                // TemporaryRead and DoNotNeedSendResource leave the field list unchanged.
                if (result.Status == ResourceAccess.Allowed)
                {
                    //save fieldAttachments before adding new attachment
                    field.OldFieldAttachments = field.FieldAttachments.ToList();
                    //add new attachment
                    AddAttachmentToFieldItem(file.AbsolutePath, field);
                }

                HideSpinner.Invoke();
                ConstructAndShowMessage(result);

                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);

                // Ids of zero or below skip the reload event.
                if (field.FieldId > 0)
                {
                    RaiseFieldAttachmentsChangeEvent(field.FieldId);
                }
            });
        }

        /// <summary>
        /// Same flow as the overload above, but with only an id nothing is added to a field item
        /// locally. The reload event is the only signal that the field's attachments changed.
        /// </summary>
        public void CreateAttachment(FileInfo file, int fieldId, double longitude, double latitude, double altitude,
            DateTime createdAt, string createdBy)
        {
            ShowSpinner.Invoke();
            Task.Factory.StartNew(() =>
            {
                var result = CreateRemoteAttachment(file, fieldId, longitude, latitude, altitude, createdAt, createdBy);

                HideSpinner.Invoke();
                ConstructAndShowMessage(result);

                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);

                if (fieldId > 0)
                {
                    RaiseFieldAttachmentsChangeEvent(fieldId);
                }

            });
        }

        /// <summary>
        /// Reads location, server time and author itself, then looks the field up in FormItems.
        /// This overload shows no result message, even on failure; callers see only the events.
        /// </summary>
        public void CreateAttachment(FileInfo file, int fieldId)
        {
            ShowSpinner.Invoke();

            Task.Factory.StartNew(() =>
            {
                // The location provider is queried once for each coordinate, so the three values
                // come from three separate calls.
                var latitude = _locationProvider.GetActualLocationPoint().Latitude;
                var longitude = _locationProvider.GetActualLocationPoint().Longitude;
                var altitude = _locationProvider.GetActualLocationPoint().Altitude;

                var createdAt = _serverTimeProvider.CurrentTime;
                // Author is UserName and Surname joined by a space with no trimming, so an empty
                // Surname leaves a trailing space. The file-type and coId/ciId helpers trim the
                // same string.
                var createdBy = _userProfileController.UserProfile.UserName + " " + _userProfileController.UserProfile.Surname;

                var result = CreateRemoteAttachment(file, fieldId, longitude, latitude, altitude, createdAt, createdBy);

                // A missing field is tolerated. The controller call has already run, and only the
                // local preview entry is skipped.
                var item = _formPresenterData.FormItems.FirstOrDefault(x => x.Id == fieldId);
                if (item != null)
                {
                    // The same success set that ConstructAndShowMessage uses.
                    if (result.Status == ResourceAccess.Allowed
                        || result.Status == ResourceAccess.TemporaryRead
                        || result.Status == ResourceAccess.DoNotNeedSendResource)
                    {
                        //save fieldAttachments before adding new attachment
                        item.OldFieldAttachments = item.FieldAttachments.ToList();
                        //add new attachment
                        AddAttachmentToFieldItem(file.AbsolutePath, item);
                    }
                }

                HideSpinner.Invoke();
                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);

                if (fieldId > 0)
                {
                    RaiseFieldAttachmentsChangeEvent(fieldId);
                }
            });
        }

        /// <summary>
        /// Attaches to an explicit object and instance rather than the form's, using the coId/ciId
        /// helper, which reads location and author itself. Both spinner calls run on the worker
        /// thread, and no field list or reload event is touched.
        /// </summary>
        public void CreateAttachment(int coId, int ciId, FileInfo fileInfo)
        {
            Task.Factory.StartNew(() =>
            {
                ShowSpinner.Invoke();
                var result = CreateRemoteAttachment(coId, ciId, fileInfo);
                HideSpinner.Invoke();
                ConstructAndShowMessage(result);
                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);
            });
        }

        /// <summary>
        /// Create attachment for field via files batch
        /// </summary>
        /// <param name="files"></param>
        /// <param name="fieldId"></param>
        /// <param name="isFileType"></param>
        public void CreateAttachments(IList<FileInfo> files, int fieldId, bool isFileType)
        {
            // Only this log line runs on the calling thread. The files list is enumerated later on
            // the worker, so it should stay unchanged until the task finishes.
            Logger.Debug($"Start create {files.Count} attachments");

            Task.Factory.StartNew(() =>
            {
                ShowSpinner.Invoke();

                // Location is read once and shared by every file in the batch.
                var latitude = _locationProvider.GetActualLocationPoint().Latitude;
                var longitude = _locationProvider.GetActualLocationPoint().Longitude;
                var altitude = _locationProvider.GetActualLocationPoint().Altitude;

                // Starts as success and is replaced by each failing result, so the final message
                // reports the last failure in the batch, or success if none failed. Example: the
                // statuses Allowed, NotEnoughSpase, Allowed end with the NotEnoughSpase message.
                var attachResult = new ResourceOperationResult(FakeId, ResourceAccess.Allowed, "");
                foreach (var file in files)
                {
                    // Uses the file-type helper, which stages through the temp and origin
                    // sub-paths and sets author and creation time itself.
                    var result = CreateRemoteAttachment(file, fieldId, isFileType, longitude, latitude, altitude);
                    
                    var item = _formPresenterData.FormItems.FirstOrDefault(x => x.Id == fieldId);
                    // The field is looked up again for each file. OldFieldAttachments is
                    // overwritten on every successful file, so after the batch it holds the list
                    // as it was before the last added file. File-type fields get no local picture
                    // at all.
                    if (item != null && !isFileType)
                    {
                        if (result.Status == ResourceAccess.Allowed
                            || result.Status == ResourceAccess.TemporaryRead
                            || result.Status == ResourceAccess.DoNotNeedSendResource)
                        {
                            //save fieldAttachments before adding new attachment
                            item.OldFieldAttachments = item.FieldAttachments.ToList();

                            //add new attachment
                            AddAttachmentToFieldItem(file.AbsolutePath, item);
                        }
                    }

                    if (result.Status != ResourceAccess.Allowed
                        && result.Status != ResourceAccess.TemporaryRead
                        && result.Status != ResourceAccess.DoNotNeedSendResource)
                    {
                        attachResult = result;
                    }
                }

                //for not file type we attach not only text, but media. So, need to reload media. 
                //For file type only need to reload text items, but we don't know, need to reload or not. However, it works fast. 
                //So do not to check just do it at once

                HideSpinner.Invoke();
                ConstructAndShowMessage(attachResult);
                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);
                // Raised for every batch, whatever fieldId is, unlike the overloads that check for
                // a positive id.
                RaiseFieldAttachmentsChangeEvent(fieldId);
            });
        }

        /// <summary>
        /// Create attachment for field via Filelextbox/Extra field custom attachments
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fieldId"></param>
        public void CreateAttachment(FileInfo file, int fieldId, Action OnCompleteAttach)
        {
            // Single-file variant that also runs OnCompleteAttach on the worker thread right after
            // the picture is added. The callback is skipped when the field is missing or the
            // status is outside the success set.
            Task.Factory.StartNew(() =>
            {
                ShowSpinner.Invoke();

                var latitude = _locationProvider.GetActualLocationPoint().Latitude;
                var longitude = _locationProvider.GetActualLocationPoint().Longitude;
                var altitude = _locationProvider.GetActualLocationPoint().Altitude;

                var createdAt = _serverTimeProvider.CurrentTime;
                var createdBy = _userProfileController.UserProfile.UserName + " " + _userProfileController.UserProfile.Surname;

                var result = CreateRemoteAttachment(file, fieldId, longitude, latitude, altitude, createdAt, createdBy);

                var item = _formPresenterData.FormItems.FirstOrDefault(x => x.Id == fieldId);
                if (item != null)
                {
                    if (result.Status == ResourceAccess.Allowed
                        || result.Status == ResourceAccess.TemporaryRead
                        || result.Status == ResourceAccess.DoNotNeedSendResource)
                    {
                        //save fieldAttachments before adding new attachment
                        item.OldFieldAttachments = item.FieldAttachments.ToList();

                        //add new attachment
                        AddAttachmentToFieldItem(file.AbsolutePath, item);
                        // Runs before the spinner is hidden and before the message and events, so
                        // the callback sees the field list already extended.
                        OnCompleteAttach();
                    }
                }

                HideSpinner.Invoke();
                ConstructAndShowMessage(result);

                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);
                RaiseFieldAttachmentsChangeEvent(fieldId);
            });
        }

        /// <summary>
        /// Rewrites existing attachments of the given instance, matching each file to an attachment
        /// by exact, case-sensitive file name. Files with no match are skipped. If the instance
        /// itself is missing, nothing is updated and the success message is still shown.
        /// </summary>
        public void UpdateAttachments(IList<FileInfo> files, int coId, int ciId)
        {
            Task.Factory.StartNew(() =>
            {
                ShowSpinner.Invoke();
                Logger.Debug($"Start updating {files.Count}attachments");

                var attachResult = new ResourceOperationResult(FakeId, ResourceAccess.Allowed, "");
                var instance = _customInstanceController.GetInstanceBy(coId, ciId);
                if (instance != null)
                {
                    foreach (var file in files)
                    {
                        // A null Attachments list is treated as empty, so every file is skipped.
                        var attachment =
                            (instance.Attachments ?? new List<CustomAttachment>())
                                .FirstOrDefault(x => x.FileName.Equals(file.Name));

                        if (attachment == null)
                        {
                            Logger.Debug("Attachment for update is absent");
                            continue;
                        }

                        // Only attachments whose status is Asynced are pushed to the server.
                        // Others are rewritten locally and report DoNotNeedSendResource, which
                        // still counts as success.
                        var result = UpdateRemoteAttachment(file, attachment.Id, attachment.Status == CustomAttachmentStatuses.Asynced);

                        if (result.Status != ResourceAccess.Allowed
                            && result.Status != ResourceAccess.TemporaryRead
                            && result.Status != ResourceAccess.DoNotNeedSendResource)
                        {
                            // As in the batch create, only the last failing result is kept for the
                            // message.
                            attachResult = result;
                        }
                    }
                }

                HideSpinner?.Invoke();
                ConstructAndShowMessage(attachResult);
                RaiseUpdateAttachmentEvent(ResourceAccess.Allowed);
            });
        }

        /// <summary>
        /// Looks up the attachment synchronously on the calling thread among those still needing
        /// sync for the form's object, then resubmits its stored metadata through the controller.
        /// It returns quietly, with no spinner, message or event, when the id is not pending or the
        /// attachment has no positive instance id.
        /// </summary>
        public void ResendAttachment(int id)
        {
            Logger.Debug($"Start resend Attachment with id = {id}");

            var attachments = _customInstanceController.GetNeedSyncAttachments(_formPresenterData.ObjectId) ?? new List<CustomAttachment>();
            var attachment = attachments.FirstOrDefault(x => x.Id == id);

            if (attachment == null || attachment.CiId <= 0)
            {
                return;
            }

            ShowSpinner.Invoke();

            Task.Factory.StartNew(() =>
            {
                // Only the file name and coordinates are carried; size, author, creation time and
                // temp id are left unset.
                var fileInfo = new AttachmentInfo
                {
                    FileName = attachment.FileName,
                    Latitude = attachment.Latitude,
                    Longitude = attachment.Longitude,
                    Altitude = attachment.Altitude
                };

                // The file-field flag comes from the stored attachment, and the last flag is fixed
                // to false. The file-type create helper passes isFileType for both.
                var result = _customInstanceController.CreateAttachmentSync(attachment.CoId, attachment.CiId, fileInfo, attachment.FieldId, attachment.IsFileField, false);
                Logger.Debug($"ResendAttachment => result.Status=[{result.Status.GetDescription()}]");

                HideSpinner.Invoke();
                ConstructAndShowMessage(result);
                RaiseCreateAttachmentEvent(ResourceAccess.Allowed);

                if (attachment.FieldId > 0)
                {
                    RaiseFieldAttachmentsChangeEvent(attachment.FieldId);
                }
            });
        }

        #region [ custom object create attachment can operations ]

        /// <summary>
        /// Success statuses give the localized "Media attached" text. Any other status shows the
        /// result's own message, or a localized "Error!" when that message is empty. Example: the
        /// zero-size result built by the helpers has an empty message, so it is shown as "Error!".
        /// </summary>
        private void ConstructAndShowMessage(ResourceOperationResult result)
        {
            var attachStatus = _l10NProvider.GetStringFor("media_attached", "Media attached");

            if (result.Status != ResourceAccess.Allowed
                && result.Status != ResourceAccess.TemporaryRead
                && result.Status != ResourceAccess.DoNotNeedSendResource)
            {
                attachStatus = string.IsNullOrEmpty(result.ErrorMessage) ? _l10NProvider.GetStringFor("error", "Error!") : result.ErrorMessage;
            }

            ShowMessage?.Invoke(attachStatus);
        }

        /// <summary>
        /// Adds a local preview entry to the field. Its id is the hash code of the absolute path,
        /// unless the form's instance already has an attachment with the same file name; then that
        /// attachment's id is used, so the preview lines up with the stored record.
        /// </summary>
        private void AddAttachmentToFieldItem(string absolutePath, ICustomObjectFormAdapterItem field)
        {
            if (field == null)
            {
                return;
            }

            var id = absolutePath.GetHashCode();
            var instance = _customInstanceController.GetInstanceBy(_formPresenterData.ObjectId, _formPresenterData.InstanceId);
            if (instance != null)
            {
                if (instance.Attachments?.Count > 0)
                {
                    var fileName = Path.GetFileName(absolutePath);
                    // Only the file-name part is compared, so two paths ending in the same name
                    // map to the same stored attachment. With no match, the hash id is kept.
                    id = instance.Attachments.FirstOrDefault(x => x.FileName == fileName)?.Id ?? id;
                    Logger.Debug($"Get id for new attachment: {id}");
                }
            }

            Logger.Debug($"Add attachment with id = {id} to field");
            // Nothing here checks for duplicates, so calling twice with one path adds two entries.
            field.FieldAttachments.Add(new CustomAttachmentPicture
            {
                Id = id,
                LocalAbsolutePath = absolutePath
            });
        }

        /// <summary>
        /// Create field attachment
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fieldId"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="altitude"></param>
        /// <returns></returns>
        private ResourceOperationResult CreateRemoteAttachment(FileInfo file, int fieldId, double longitude, double latitude, double altitude, DateTime createdAt, string createdBy)
        {
            // Used by the field overloads that supply author and time. FileBytes must be non-null,
            // because its length is read without a check. The file is written under its bare name
            // rather than a temp or origin sub-path, and the space check runs before anything is
            // written.
            var emptySize = _storageManager.GetEmptyInternalStorageSize();
            if (emptySize - file.FileBytes.Length < DefaultFreeSpace)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, _notEnoughFreeSpace);
            }

            _storageManager.WriteFile(file.Name, file.FileBytes);

            var extension = Path.GetExtension(file.Name);
            // Images are shrunk in place at the stored path after writing. The FileSize sent below
            // is still the length of the bytes as supplied, before shrinking.
            if (extension.IsImage())
            {
                Logger.Debug("Start reduce image " + file.Name);

                var reduceDecorator = _imageTransformDecoratorFactory.CreateDecorator<AbstractReduceImageTransformDecorator>(null);

                reduceDecorator.ProcessImage(_storageManager.CreatePath(file.Name));
            }

            var attachmentInfo = new AttachmentInfo
            {
                TempId = file.TempId,
                FileName = file.Name,
                FileSize = file.FileBytes.Length,
                Latitude = latitude,
                Longitude = longitude,
                Altitude = altitude,
                CreatedBy = createdBy,
                CreatedAt = createdAt
            };

            Logger.Debug("Start create remote attachment[" + attachmentInfo.FileName + "]");
            // This helper always passes false for both trailing flags.
            var result = _customInstanceController.CreateAttachmentSync(_formPresenterData.ObjectId, _formPresenterData.InstanceId,
                attachmentInfo, fieldId, false, false);
            Logger.Debug("Creating remote attachment returned '" + result.Status.GetDescription() + "'");

            return result;
        }

        private void RaiseCreateAttachmentEvent(ResourceAccess args)
        {
            CreateAttachmentEvent?.Invoke(this, args);
        }

        private void RaiseUpdateAttachmentEvent(ResourceAccess args)
        {
            UpdateAttachmentEvent?.Invoke(this, args);
        }

        private void RaiseFieldAttachmentsChangeEvent(int fieldId)
        {
            FieldAttachmentsChangeEvent?.Invoke(this, new IntEventArgs(fieldId));
        }

        /// <summary>
        /// Attach file with type 'file'
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fieldId"></param>
        /// <param name="isFileType"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <param name="altitude"></param>
        /// <returns></returns>
        private ResourceOperationResult CreateRemoteAttachment(FileInfo file, int fieldId, bool isFileType, double longitude, double latitude, double altitude)
        {
            // Bytes supplied by the caller are used directly; otherwise the file is expected at
            // the temp sub-path. A temp file under MaxFileSize is read into memory and its temp
            // copy deleted at once. A larger one stays on disk and is copied to the origin
            // sub-path further down.
            long fileSize = file.FileBytes?.Length ?? 0;
            var tempName = PathHelper.GetTempAttachmentSubPath(file.TempId, _formPresenterData.ObjectId, _formPresenterData.InstanceId, file.Name);
            var originName = PathHelper.GetOriginAttachmentSubPath(file.TempId, _formPresenterData.ObjectId, _formPresenterData.InstanceId, file.Name);

            if (file.FileBytes == null || file.FileBytes.Length == 0)
            {
                fileSize = _storageManager.GetFileSize(tempName);
                // Example: a 3 MB temp file is loaded and removed from temp, while a 12 MB one is
                // left in place for CopyFile.
                if (fileSize < MaxFileSize)
                {
                    file.FileBytes = _storageManager.ReadFile(tempName);
                    _storageManager.DeleteFile(tempName);
                }
            }

            // The check uses the staged size. A temp file already loaded into memory has lost its
            // temp copy by the time this can refuse, and its content survives only in
            // file.FileBytes.
            var emptySize = _storageManager.GetEmptyInternalStorageSize();
            if (emptySize - fileSize < DefaultFreeSpace)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, _notEnoughFreeSpace);
            }

            // Zero means no bytes were supplied and the temp size was zero. It is reported with
            // NotEnoughSpase and an empty message, which ConstructAndShowMessage shows as the
            // generic error.
            if (fileSize == 0)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, "");
            }

            // Bytes in memory are written to the origin sub-path. Otherwise the large temp file is
            // copied there and then deleted from temp.
            if (file.FileBytes != null && file.FileBytes.Length > 0)
            {
                _storageManager.WriteFile(originName, file.FileBytes);
            }
            else
            {
                _storageManager.CopyFile(tempName, originName);
                _storageManager.DeleteFile(tempName);
            }

            // Shrinking happens after fileSize was captured, so the FileSize sent to the
            // controller is the size before shrinking.
            var extension = Path.GetExtension(originName);
            if (extension.IsImage())
            {
                Logger.Debug("Start reduce image " + originName);

                var reduceDecorator = _imageTransformDecoratorFactory.CreateDecorator<AbstractReduceImageTransformDecorator>(null);

                reduceDecorator.ProcessImage(_storageManager.CreatePath(originName));
            }

            // Trimmed, so an empty Surname leaves no trailing space.
            var createdBy = (_userProfileController.UserProfile.UserName + " " + _userProfileController.UserProfile.Surname).Trim();
            // fileSize is a long and is narrowed to int for AttachmentInfo.
            var attachmentInfo = new AttachmentInfo
            {
                TempId = file.TempId,
                FileName = file.Name,
                FileSize = (int)fileSize,
                Latitude = latitude,
                Longitude = longitude,
                Altitude = altitude,
                CreatedBy = createdBy,
                CreatedAt = _serverTimeProvider.CurrentTime
            };

            Logger.Debug("Start create remote attachment[" + Newtonsoft.Json.JsonConvert.SerializeObject(attachmentInfo, Newtonsoft.Json.Formatting.None) + "]");
            // isFileType is passed for both trailing flags.
            var result = _customInstanceController.CreateAttachmentSync(_formPresenterData.ObjectId, _formPresenterData.InstanceId, attachmentInfo, fieldId, isFileType, isFileType);
            Logger.Debug("Creating remote attachment returned '" + result.Status.GetDescription() + "'");

            return result;
        }

        /// <summary>
        /// Rewrites the origin file of an existing attachment. When needSend is true it hands that
        /// file to the transmission manager under parentId; no new attachment record is created.
        /// </summary>
        private ResourceOperationResult UpdateRemoteAttachment(FileInfo file, int parentId, bool needSend)
        {
            long fileSize = file.FileBytes?.Length ?? 0;
            var tempName = PathHelper.GetTempAttachmentSubPath(file.TempId, _formPresenterData.ObjectId, _formPresenterData.InstanceId, file.Name);
            var originName = PathHelper.GetOriginAttachmentSubPath(file.TempId, _formPresenterData.ObjectId, _formPresenterData.InstanceId, file.Name);

            // This follows the same staging rules as the create path.
            if (file.FileBytes == null || file.FileBytes.Length == 0)
            {
                fileSize = _storageManager.GetFileSize(tempName);
                if (fileSize < MaxFileSize)
                {
                    file.FileBytes = _storageManager.ReadFile(tempName);
                    _storageManager.DeleteFile(tempName);
                }
            }

            var emptySize = _storageManager.GetEmptyInternalStorageSize();
            if (emptySize - fileSize < DefaultFreeSpace)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, _notEnoughFreeSpace);
            }

            if (fileSize == 0)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, "");
            }

            if (file.FileBytes != null && file.FileBytes.Length > 0)
            {
                _storageManager.WriteFile(originName, file.FileBytes);
            }
            else
            {
                _storageManager.CopyFile(tempName, originName);
                _storageManager.DeleteFile(tempName);
            }

            // The image test uses the file's own name, while the shrink acts on the origin
            // sub-path.
            var extension = Path.GetExtension(file.Name);
            if (extension.IsImage())
            {
                Logger.Debug("Start reduce image " + file.Name);

                var reduceDecorator = _imageTransformDecoratorFactory.CreateDecorator<AbstractReduceImageTransformDecorator>(null);

                // As in the create paths, the origin sub-path is resolved with CreatePath.
                reduceDecorator.ProcessImage(_storageManager.CreatePath(originName));
            }

            // Allowed is returned as soon as SendFile returns; its outcome is not inspected here.
            // The timestamp is the current server time in the app's string format, and
            // "co_attachment" is passed with the upload.
            if (needSend)
            {
                Logger.Debug("Start update remote file [" + originName + "]");
                _fileTransmissionManager.SendFile(originName, _serverTimeProvider.CurrentTime.ToZenralixFormatString(), "co_attachment", parentId);
                return new ResourceOperationResult(FakeId, ResourceAccess.Allowed, "");
            }

            // Reached when the attachment is not Asynced; only the origin file on the device has
            // been replaced.
            Logger.Debug("Update only local file [" + file.Name + "]");
            return new ResourceOperationResult(FakeId, ResourceAccess.DoNotNeedSendResource, "");
        }

        /// <summary>
        /// Create custom attachment
        /// </summary>
        /// <param name="coId"></param>
        /// <param name="ciId"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private ResourceOperationResult CreateRemoteAttachment(int coId, int ciId, FileInfo file)
        {
            // Ids come from the arguments instead of the form data, and location, author and time
            // are read here. Temp files are pulled into memory only below MaxFileSizeForRam.
            long fileSize = file.FileBytes?.Length ?? 0;
            var tempName = PathHelper.GetTempAttachmentSubPath(file.TempId, coId, ciId, file.Name);
            var originName = PathHelper.GetOriginAttachmentSubPath(file.TempId, coId, ciId, file.Name);
            
            if (file.FileBytes == null || file.FileBytes.Length == 0)
            {
                fileSize = _storageManager.GetFileSize(tempName);
                // Example: a 300-byte temp file is loaded and deleted from temp, while a
                // 2,000-byte one stays on disk and goes through CopyFile.
                if (fileSize < MaxFileSizeForRam)
                {
                    file.FileBytes = _storageManager.ReadFile(tempName);
                    _storageManager.DeleteFile(tempName);
                }
            }
            
            // The same free-space and zero-size rules as the field helpers apply, with the same
            // results.
            var emptySize = _storageManager.GetEmptyInternalStorageSize();
            if (emptySize - fileSize < DefaultFreeSpace)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, _notEnoughFreeSpace);
            }

            if (fileSize == 0)
            {
                return new ResourceOperationResult(FakeId, ResourceAccess.NotEnoughSpase, "");
            }

            if (file.FileBytes != null && file.FileBytes.Length > 0)
            {
                _storageManager.WriteFile(originName, file.FileBytes);
            }
            else
            {
                _storageManager.CopyFile(tempName, originName);
                _storageManager.DeleteFile(tempName);
            }

            var extension = Path.GetExtension(originName);
            if (extension.IsImage())
            {
                Logger.Debug("Start reduce image " + originName);

                var reduceDecorator = _imageTransformDecoratorFactory.CreateDecorator<AbstractReduceImageTransformDecorator>(null);

                reduceDecorator.ProcessImage(_storageManager.CreatePath(originName));
            }

            var createdBy = (_userProfileController.UserProfile.UserName + " " + _userProfileController.UserProfile.Surname).Trim();
            // Each coordinate comes from a separate location-provider call made while building the
            // object.
            var attachmentInfo = new AttachmentInfo
            {
                TempId = file.TempId,
                FileName = file.Name,
                FileSize = (int)fileSize,
                Latitude = _locationProvider.GetActualLocationPoint().Latitude,
                Longitude = _locationProvider.GetActualLocationPoint().Longitude,
                Altitude = _locationProvider.GetActualLocationPoint().Altitude,
                CreatedBy = createdBy,
                CreatedAt = _serverTimeProvider.CurrentTime
            };

            Logger.Debug("Start create remote attachment[" + Newtonsoft.Json.JsonConvert.SerializeObject(attachmentInfo, Newtonsoft.Json.Formatting.None) + "]");
            // The attachment is created with field id 0 and both flags false, so it is tied to no
            // form field.
            var result = _customInstanceController.CreateAttachmentSync(coId, ciId, attachmentInfo, 0, false , false);
            Logger.Debug("Creating remote attachment returned '" + result.Status.GetDescription() + "'");
            
            return result;
        }

        #endregion [ custom object create attachment can operations ]

        #endregion [ custom object create attachment ]
    }
}
