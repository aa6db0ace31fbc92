/*
 * Builds view items for a custom instance's attachments, decides which attachment actions the
 * current user may take, and starts attachment downloads. Each public item builder first calls
 * SetupFor, which loads the object's permission entries. Unless one was supplied through
 * InitEnvironment, SetupFor also builds the script environment that evaluates the permission
 * rules. Items get a remote URL from the settings host, plus a local path when the original or
 * thumbnail file is already stored. Download progress callbacks record file names in a shared set
 * so that items built later show a downloading state, and the finish callback removes the name and
 * asks the view to refresh.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Presenters.Settings;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;

namespace Zenralix.Implementations.Presenters.CustomAttachmentsItemsOperations.Standard
{
    public class MakeCustomAttachmentsItemsOperationStandard : IMakeCustomAttachmentsItemsOperation
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MakeCustomAttachmentsItemsOperationStandard>();
        private const string ThumbFolder = "thumb/";
        /// <summary>
        /// Field id meaning no particular field; ConstructFileName adds a field name only for ids
        /// above it.
        /// </summary>
        private const int AllAttachments = 0;
        /// <summary>
        /// The view hooks start as no-op actions and are assigned by the view; the private getters
        /// let only this class invoke them.
        /// </summary>
        public Action StartLoading { private get; set; } = ActionStub.NullAction;
        public Action<string> UpdateLoadingMessage { private get; set; } = ActionStub.NullAction;
        public Action StopLoading { private get; set; } = ActionStub.NullAction;
        public Action<string, string> ShowMessage { private get; set; } = ActionStub.NullAction;
        public Action NeedUpdate { private get; set; } = ActionStub.NullAction;

        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomObjectController _customObjectController;
        private readonly ICustomFieldController _customFieldController;
        private readonly ICustomPermissionController _customPermissionController;
        private readonly IStorageManager _storageManager;
        private readonly IFileTransmissionManager _fileTransmissionManager;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly ISettingsPresenter _settingsPresenter;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;

        /// <summary>
        /// Evaluates the permission rule scripts; _jsBuiltHere records whether SetupFor created it,
        /// which decides whether a later object change may replace it.
        /// </summary>
        private IJsEnvironment? _js;
        private bool _jsBuiltHere;
        private readonly IL10NProvider _l10NProvider;
        private readonly IRemoteSettingsController _remoteSettingsController;
        /// <summary>
        /// Object whose permissions are currently held in _permissions; it starts at 0.
        /// </summary>
        private int _coId;
        private IList<CustomPermission> _permissions;
        /// <summary>
        /// Sub paths of files currently reported as downloading: UpdateLoadingProgress adds them,
        /// OnFinishLoadingProcess removes them, and MakeAttachmentItem reads them.
        /// </summary>
        private readonly SynchronizedCollection<string> _downloadFiles = new();

        public MakeCustomAttachmentsItemsOperationStandard(ICustomInstanceController customInstanceController,
            ICustomObjectController customObjectController, ICustomFieldController customFieldController,
            IStorageManager storageManager, ISettingsPresenter settingsPresenter,
            IJsEnvironmentBuilder jsEnvironmentBuilder, ICustomPermissionController customPermissionController,
            IFileTransmissionManager fileTransmissionManager, IInternetConnectionChecker internetConnectionChecker,
            IL10NProvider l10NProvider, IRemoteSettingsController remoteSettingsController)
        {
            _customInstanceController = customInstanceController;
            _customObjectController = customObjectController;
            _customFieldController = customFieldController;
            _storageManager = storageManager;
            _fileTransmissionManager = fileTransmissionManager;
            _internetConnectionChecker = internetConnectionChecker;
            _settingsPresenter = settingsPresenter;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _customPermissionController = customPermissionController;
            _l10NProvider = l10NProvider;
            _remoteSettingsController = remoteSettingsController;
        }

        public bool IsViewAttachmentPermitted =>
            HasPermissionByName(PermissionNames.AfVAttachments.GetDescription());

        /// <summary>
        /// Online, only the create permission is checked; offline, both the offline create
        /// permission and the create permission must pass.
        /// </summary>
        public bool IsCreateAttachmentPermitted =>
            IsInternetConnectionAvailable ? HasPermissionByName(PermissionNames.AfCAttachments.GetDescription()) :
                HasPermissionByName(PermissionNames.AfCAttachmentsOffline.GetDescription()) && HasPermissionByName(PermissionNames.AfCAttachments.GetDescription());

        public bool IsCreatePhotoPermitted =>
            HasPermissionByName(PermissionNames.AfCPhotos.GetDescription());

        /// <summary>
        /// Updating also requires the remote engine setting to be below 2, in addition to the
        /// update permission.
        /// </summary>
        public bool IsUpdateAttachmentPermitted =>
            IsCo1() && HasPermissionByName(PermissionNames.AfUAttachments.GetDescription());

        /// <summary>
        /// Follows the same online and offline rule as creation, using the delete permissions.
        /// </summary>
        public bool IsDeleteAttachmentPermitted =>  
            IsInternetConnectionAvailable
                ? HasPermissionByName(PermissionNames.AfDAttachments.GetDescription())
                : HasPermissionByName(PermissionNames.AfDAttachmentsOffline.GetDescription()) &&
                  HasPermissionByName(PermissionNames.AfDAttachments.GetDescription());
        

        /// <summary>
        /// Only an unreachable host counts as offline; every other status is treated as connected.
        /// </summary>
        private bool IsInternetConnectionAvailable => (_internetConnectionChecker.RemoteHostStatus() != NetworkConnectionStatuses.NotReachable);
        
        /// <summary>
        /// An engine value of 1, or any value below 2, passes. GetCoEngine also yields 1 when the
        /// settings cannot be read, so updating then depends on the permission alone.
        /// </summary>
        private bool IsCo1()
        {
            return GetCoEngine() < 2;
        }

        /// <summary>
        /// Uses a caller's script environment for rule evaluation; clearing _jsBuiltHere stops
        /// SetupFor from replacing it. The loaded object id is not reset, so permissions already
        /// loaded stay cached.
        /// </summary>
        public void InitEnvironment(IJsEnvironment js)
        {
            _js = js;
            _jsBuiltHere = false;
        }

        /// <summary>
        /// Returns a visible item for each attachment except those with neither a server path nor a
        /// file name. A missing instance or attachment list yields an empty list.
        /// </summary>
        public IList<CustomAttachmentItem> MakeAttachmentItems(int coId, int ciId)
        {
            SetupFor(coId);
            var result = new List<CustomAttachmentItem>();
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);

            if (instance?.Attachments != null)
            {
                Logger.Debug($"Try make attachment items from {instance.Attachments.Count} attachments");

                foreach (var item in instance.Attachments)
                {
                    if (IsAttachmentBroken(item))
                    {
                        Logger.Debug($"Broken attachment with name {item.FileName ?? string.Empty}");
                        continue;
                    }

                    result.Add(MakeAttachmentItem(item));
                }
            }

            Logger.Debug($"Made {result.Count} attachment items");
            return result;
        }

        /// <summary>
        /// Filtered variant: drops archived attachments, attachments with neither path nor name,
        /// and attachments whose extension does not match the requested types. Kept items are
        /// marked visible or hidden rather than removed.
        /// </summary>
        public IList<CustomAttachmentItem> MakeAttachmentItems(int coId, int ciId, int fieldId,
            AttachmentsType types, bool isFileField, bool isSignature)
        {
            SetupFor(coId);
            var result = new List<CustomAttachmentItem>();
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);

            if (instance?.Attachments != null)
            {
                Logger.Debug($"Try make attachment items from {instance.Attachments.Count} attachments");

                foreach (var item in instance.Attachments)
                {
                    if (item.Status == CustomAttachmentStatuses.Archived)
                    {
                        Logger.Debug($"Broken attachment with name {item.FileName ?? string.Empty}");
                        continue;
                    }

                    if (IsAttachmentBroken(item))
                    {
                        Logger.Debug($"Broken attachment with name {item.FileName ?? string.Empty}");
                        continue;
                    }

                    if (!IsAttachmentEqualTypes(item, types))
                    {
                        Logger.Debug($"Broken attachment with name {item.FileName ?? string.Empty}");
                        continue;
                    }

                    // For example, fieldId 0 with isFileField false makes every kept item visible.
                    // fieldId 5 shows only items whose FieldId is 5, and isFileField true further
                    // requires the item's IsFileField flag.
                    var isVisible = (fieldId == 0 || item.FieldId == fieldId) && (!isFileField || item.IsFileField);

                    result.Add(MakeAttachmentItem(item, isVisible));

                    // For signatures only the first kept attachment is returned, whether it is
                    // visible or not.
                    if (isSignature)
                    {
                        break;
                    }
                }
            }

            Logger.Debug($"Made {result.Count} attachment items");
            return result;
        }

        /// <summary>
        /// Finds the attachment by id and downloads host plus server path into the origin sub path,
        /// reporting progress and completion to the callbacks below. A missing instance, list or id
        /// shows a not-found message instead.
        /// </summary>
        public void DownloadAttachmentFile(int id, int coId, int ciId)
        {
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);
            var attachment = instance?.Attachments?.FirstOrDefault(x => x.Id == id);

            if (attachment != null)
            {
                // Trailing slashes are trimmed because the server path is appended directly, so a
                // path starting with a slash does not give a doubled slash.
                var host = _settingsPresenter.Host.TrimEnd('/');
                var src = $"{host}{attachment.ServerRelativePath}";
                // The saved file name is the attachment's stored file name, falling back to the
                // server path when none is stored.
                var fileName = string.IsNullOrEmpty(attachment.FileName) ? Path.GetFileName(src) : attachment.FileName;

                _fileTransmissionManager.DownloadFileAsync(src, PathHelper.GetOriginAttachmentSubPath(id, coId, ciId, fileName),
                    OnFinishLoadingProcess, UpdateLoadingProgress);
                return;
            }

            ShowMessage?.Invoke(_l10NProvider.GetStringFor("error", "Error"), _l10NProvider.GetStringFor("attachment_not_found", "Attachment not found"));
        }

        /// <summary>
        /// Joins the object name, the instance id, the field name (only for a positive fieldId) and
        /// the current local date and time with underscores, then normalises the result. A missing
        /// object or field is left out, and a missing instance falls back to the passed ciId.
        /// </summary>
        public string ConstructFileName(int coId, int ciId, int fieldId)
        {
            var fileName = string.Empty;
            var co = _customObjectController.GetCustomObjectBy(coId);
            fileName += co != null ? $"{co.Name}_" : string.Empty;

            var ci = _customInstanceController.GetInstanceBy(coId, ciId);
            fileName += $"{ci?.CiId ?? ciId}_";

            if (fieldId > AllAttachments)
            {
                var cf = _customFieldController.GetModel().GetCustomFieldBy(coId, fieldId);
                fileName += cf != null ? $"{cf.Name}_" : string.Empty;
            }

            // For example, object "Work Order", instance 42 and field "Photo" give "Work
            // Order_42_Photo_" followed by the date as yyyy-MM-dd and the time as HH-mm-ss.
            fileName += $"{DateTime.Now:yyyy-MM-dd}_{DateTime.Now:HH-mm-ss}";

            // Every character other than an ASCII letter, a digit, a dot or a hyphen becomes an
            // underscore, and the result is lowercased. The example above becomes
            // "work_order_42_photo_" plus the date and time.
            var regex = new Regex("[^a-zA-Z0-9.-]");
            return regex.Replace(fileName, "_").ToLower();
        }

        /// <summary>
        /// Skips reloading when the object id is unchanged, so a second call for the same object
        /// reuses the cached permissions. A script environment set through InitEnvironment is kept
        /// even when the object id changes; one built here is rebuilt for the new object id.
        /// </summary>
        private void SetupFor(int coId)
        {
            if (_coId == coId)
            {
                return;
            }

            _coId = coId;

            if (_js == null || _jsBuiltHere)
            {
                var configuration = _jsEnvironmentBuilder.GetEmptyConfiguration()
                    .SetCustomObjectId(coId);
                _js = _jsEnvironmentBuilder.Build(configuration);
                _jsBuiltHere = true;
            }
            
            _permissions = GetPermissionsBy(coId);
        }

        /// <summary>
        /// Ends the loading display and drops the file from the in-progress set. NeedUpdate then
        /// lets the view rebuild items, so the state leaves Downloading; a failure also shows an
        /// error.
        /// </summary>
        private void OnFinishLoadingProcess(bool success, string fileName)
        {
            StopLoading?.Invoke();
            if (_downloadFiles.Contains(fileName))
            {
                _downloadFiles.Remove(fileName);
            }
                
            NeedUpdate?.Invoke();

            if (!success)
            {
                ShowMessage.Invoke(_l10NProvider.GetStringFor("error", "Error"), GetErrorMessage());
            }
        }

        /// <summary>
        /// The failure text depends on connectivity at the moment the download finishes, not when
        /// it started.
        /// </summary>
        protected string GetErrorMessage()
        {
            return IsInternetConnectionAvailable ?  _l10NProvider.GetStringFor("download_error", "Download error") : _l10NProvider.GetStringFor("go_online_for_downloading", "Please go online to start downloading");
        }

        /// <summary>
        /// Shows the percentage and marks the file as downloading. MakeAttachmentItem compares this
        /// set against the origin sub path, so an item shows Downloading only when the reported
        /// name equals that path.
        /// </summary>
        protected void UpdateLoadingProgress(int percent, string fileName)
        {
            UpdateLoadingMessage?.Invoke($"{percent}%");

            if (!_downloadFiles.Contains(fileName))
                _downloadFiles.Add(fileName);
        }

        /// <summary>
        /// The extension comes from the file name when one is present, otherwise from the server
        /// path.
        /// </summary>
        private bool IsAttachmentEqualTypes(CustomAttachment attachment, AttachmentsType types)
        {
            return IsExtensionSuitTypes(string.IsNullOrEmpty(attachment.FileName)
                ? Path.GetExtension(attachment.ServerRelativePath)
                : Path.GetExtension(attachment.FileName), types);
        }

        private bool IsExtensionSuitTypes(string ext, AttachmentsType types)
        {
            // All accepts any extension, even an empty one. Otherwise Picture and Video are tested
            // separately, so a value with both flags accepts either kind.
            if (types.Equals(AttachmentsType.All))
            {
                return true;
            }

            if ((types & AttachmentsType.Picture) != 0 && ext.IsImage())
            {
                return true;
            }

            if ((types & AttachmentsType.Video) != 0 && ext.IsVideo())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An attachment counts as broken only when both the server path and the file name are
        /// empty; either one alone is enough to keep it.
        /// </summary>
        private bool IsAttachmentBroken(CustomAttachment attachment)
        {
            return string.IsNullOrEmpty(attachment.ServerRelativePath) &&
                     string.IsNullOrEmpty(attachment.FileName);
        }

        private CustomAttachmentItem MakeAttachmentItem(CustomAttachment attachment, bool isVisible = true)
        {
            // The URL prefers the thumbnail path, falls back to the full server path, and stays
            // unset when both are empty.
            var item = new CustomAttachmentItem(attachment);

            if (!string.IsNullOrEmpty(attachment.ThumbServerRelativePath))
            {
                item.Url = _settingsPresenter.Host.TrimEnd('/') + PortPrefix() +
                           attachment.ThumbServerRelativePath;

            }
            else if (!string.IsNullOrEmpty(attachment.ServerRelativePath))
            {
                item.Url = _settingsPresenter.Host.TrimEnd('/') + PortPrefix() +
                           attachment.ServerRelativePath;
            }

            // A local path is looked up only when a file name exists. A stored original wins over
            // a stored thumbnail, and with neither the local path stays unset.
            if (!string.IsNullOrEmpty(attachment.FileName))
            {
                if (_storageManager.IsFileExist(GetAttachmentFileName(attachment)))
                {
                    item.LocalAbsolutePath = _storageManager.GetAbsolutePath(
                        PathHelper.GetOriginAttachmentSubPath(attachment.Id, attachment.CoId, attachment.CiId, attachment.FileName));
                }
                else
                {
                    var path = GetAttachmentThumbFileName(attachment);

                    if (_storageManager.IsFileExist(path))
                    {
                        item.LocalAbsolutePath = _storageManager.GetAbsolutePath(path);
                    }
                }
            }

            // Any stored local file, original or thumbnail, counts as viewed; an active download
            // overrides this with Downloading.
            item.FileState = string.IsNullOrEmpty(item.LocalAbsolutePath)
                ? CustomAttachmentItem.FileStates.NotViewed
                : CustomAttachmentItem.FileStates.Viewed;

            if (_downloadFiles.Contains(GetAttachmentFileName(attachment)))
            {
                item.FileState = CustomAttachmentItem.FileStates.Downloading;
            }
            
            item.IsVisible = isVisible;
            return item;
        }

        private string GetAttachmentThumbFileName(CustomAttachment attachment)
        {
            return PathHelper.GetThumbAttachmentSubPath(attachment.Id, attachment.CoId, attachment.CiId, attachment.FileName);
        }

        private string GetAttachmentFileName(CustomAttachment attachment)
        {
            return PathHelper.GetOriginAttachmentSubPath(attachment.Id, attachment.CoId, attachment.CiId, attachment.FileName);
        }

        /// <summary>
        /// Returns an empty string, so URLs are the trimmed host followed directly by the path.
        /// </summary>
        private string PortPrefix()
        {
            return string.Empty;
        }

        /// <summary>
        /// An action with no permission entry, or with no entries loaded at all, is allowed. An
        /// entry is allowed only when its rule script evaluates to true.
        /// </summary>
        private bool HasPermissionByName(string name)
        {
            var permission = _permissions?.FirstOrDefault(x => x.Action == name);
            return permission == null || CalculatesScript(permission.Rule);
        }

        /// <summary>
        /// An empty rule, a missing environment or a script that throws all count as denied;
        /// exceptions are logged and not rethrown.
        /// </summary>
        private bool CalculatesScript(string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                return false;
            }

            try
            {
                return _js?.CalculateFunction(script) ?? false;
            }
            catch (Exception ex)
            {
                Logger.Error($"Script [{script}] throw {ex.Message} {ex.StackTrace}", ex);
            }

            return false;
        }

        /// <summary>
        /// Uses locally stored entries first. Only when there are none does it sync the object's
        /// permissions and read again, and the result may still be empty, which allows every
        /// action.
        /// </summary>
        private IList<CustomPermission> GetPermissionsBy(int coId)
        {
            var list = _customPermissionController.GetEntriesBy(coId);

            if (list.Count > 0)
            {
                return list;
            }

            _customPermissionController.SyncForCoBySync(coId);
            return _customPermissionController.GetEntriesBy(coId);
        }
        
        /// <summary>
        /// Any failure reading the remote settings yields engine 1.
        /// </summary>
        private float GetCoEngine()
        {
            try
            {
                return _remoteSettingsController.GetRemoteSettings().CoEngine;
            }
            catch (Exception)
            {
                return 1f;
            }
        }
    }
}
