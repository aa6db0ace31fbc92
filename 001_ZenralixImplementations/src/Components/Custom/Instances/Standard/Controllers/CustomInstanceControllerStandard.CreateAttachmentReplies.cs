/*
 * Builds the field values for a local attachment record and handles the server's replies to
 * requests that create attachments. CreateLocalAttachment maps an AttachmentInfo onto the fields
 * of the "attachment" custom object, choosing field aliases by the remote CoEngine setting. A
 * reply is routed through FinishedOperationBase to a success or failure handler, and each handler
 * takes and removes the request data stored in _replyParams under the reply id. On success the
 * returned record is stored and linked to its parent, and its file is moved from the temporary-id
 * path to the server-id path and queued for upload on a background task. On failure the attachment
 * is kept, created offline, or stored with an error status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;

public partial class CustomInstanceControllerStandard : ICustomInstanceControllerCrUDExt, ISubmittedCustomInstancesManager
{
    #region FinishedOperationCreateAttachment

    /// <summary>
    /// Adds a value only for each alias that exists among the attachment object's fields, so a
    /// missing field is skipped, not reported. The target record value is "coId/ciId", so coId 12
    /// and ciId 345 give "12/345".
    /// </summary>
    private IList<CustomDynamicParam> CreateLocalAttachment(int coId, int ciId, int fieldId,
        AttachmentInfo attachmentInfo)
    {
        var customObjectId = GetAttachmentCustomObjectId();
        var fields = _customFieldController.GetCustomFields(customObjectId);
        // If no fields are cached for the attachment object, it syncs them once and reads them
        // again.
        if (fields == null || fields.Count == 0)
        {
            _customFieldController.SyncFieldsForSync(customObjectId);
            fields = _customFieldController.GetCustomFields(customObjectId);
        }

        // If there are still no fields, the caller gets an empty list and no record values.
        if (fields == null || fields.Count == 0)
        {
            return new List<CustomDynamicParam>();
        }

        var coEngine = GetCoEngine();

        var customDynamicParams = new List<CustomDynamicParamStandard>();
        // An engine below 2 uses the older aliases: CoEngine 1.5 picks "file_file_name", while 2.0
        // picks "file_name".
        var fileNameAlias = coEngine < 2F ? "file_file_name" : "file_name";
        var field = fields.FirstOrDefault(x => x.Alias == fileNameAlias);
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id, attachmentInfo.FileName));
        }

        field = fields.FirstOrDefault(x => x.Alias == "file_content_type");
        if (field != null)
        {
            // Stores the extension including its dot, so "photo.jpg" gives ".jpg" and a name with
            // no extension gives an empty string.
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                Path.GetExtension(attachmentInfo.FileName)));
        }

        field = fields.FirstOrDefault(x => x.Alias == "file_size");
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                $"{attachmentInfo.FileSize}"));
        }

        var altitudeAlias = coEngine < 2F ? "sys_position_alt" : "p_alt";
        field = fields.FirstOrDefault(x => x.Alias == altitudeAlias);
        if (field != null)
        {
            // The en-GB culture makes the decimal separator a period whatever the device culture
            // is, so 12.5 is written as "12.5".
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                attachmentInfo.Altitude.ToString(CultureInfo.GetCultureInfo("en-GB"))));
        }

        var latitudeAlias = coEngine < 2F ? "sys_position_lat" : "p_lat";
        field = fields.FirstOrDefault(x => x.Alias == latitudeAlias);
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                attachmentInfo.Latitude.ToString(CultureInfo.GetCultureInfo("en-GB"))));
        }

        var longitudeAlias = coEngine < 2F ? "sys_position_long" : "p_lon";
        field = fields.FirstOrDefault(x => x.Alias == longitudeAlias);
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                attachmentInfo.Longitude.ToString(CultureInfo.GetCultureInfo("en-GB"))));
        }

        field = fields.FirstOrDefault(x => x.Alias == "sys_exif_data");
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id, attachmentInfo.ExifData));
        }

        // The field reference is written only for a positive fieldId.
        if (fieldId > 0)
        {
            field = fields.FirstOrDefault(x => x.Alias == "field");
            if (field != null)
            {
                customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id, fieldId.ToString()));
            }
        }

        field = fields.FirstOrDefault(x => x.Alias == "target_record");
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id, $"{coId}/{ciId}"));
        }

        field = fields.FirstOrDefault(x => x.Alias == "created_at");
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id,
                attachmentInfo.CreatedAt.ToZenralixFormatString()));
        }

        field = fields.FirstOrDefault(x => x.Alias == "created_by");
        if (field != null)
        {
            customDynamicParams.Add(new CustomDynamicParamStandard(field.Alias, field.Id, attachmentInfo.CreatedBy));
        }

        // Converts the list to the base parameter type that the signature returns.
        return customDynamicParams.Cast<CustomDynamicParam>().ToList();
    }
    #endregion

    /// <summary>
    /// Any exception while reading remote settings gives 1, which selects the older, pre-2 aliases.
    /// </summary>
    private float GetCoEngine()
    {
        try
        {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch (Exception)
        {
            return 1F;
        }
    }

    /// <summary>
    /// Returns -1 when no custom object named "attachment" is found.
    /// </summary>
    private int GetAttachmentCustomObjectId()
    {
        return _customObjectController.GetCustomObjectBy("attachment")?.Id ?? -1;
    }

    /// <summary>
    /// The sender is cast to IReply, so a sender of any other type throws here.
    /// </summary>
    private void OnFinishedCreateAttachment(object sender, StatusesNetOperationEventArgs arg)
    {
        FinishedOperationCreateAttachment((IReply)sender);
    }

    /// <summary>
    /// The ok handler's result is the new attachment id, and the fail handler's is a temporary,
    /// negative or server id.
    /// </summary>
    private ResourceOperationResult FinishedOperationCreateAttachment(IReply reply)
    {
        return FinishedOperationBase(reply, ProcessingOfResponseCreateAttachmentOk,
            ProcessingOfResponseCreateAttachmentFail);
    }

    /// <summary>
    /// Returns -1 when the reply carries no parsed instance, and leaves the request data in
    /// _replyParams.
    /// </summary>
    private int ProcessingOfResponseCreateAttachmentOk(IReply reply)
    {
        var instance = reply.GetParsData<CustomInstanceStandard>();
        if (instance == null)
        {
            return -1;
        }

        // Overwrites CoId with the attachment object's id before the record is saved locally.
        instance.CoId = GetAttachmentCustomObjectId();
        _model.CreateOrUpdateLocalInstance(instance);

        // If no request data was stored, requestData is null and every value taken from it below
        // falls back to -1, false or an empty string.
        _replyParams.TryRemove(reply.Id, out var requestData);

        var parentInstance = GetInstanceBy(
            (requestData as CreateAttachments)?.CoId ?? -1,
            (requestData as CreateAttachments)?.CiId ?? -1);

        var tempId = (requestData as CreateAttachments)?.AttachmentInfo.TempId ?? -1;
        var fileName = (requestData as CreateAttachments)?.AttachmentInfo.FileName ?? string.Empty;

        var coEngine = GetCoEngine();
        var fileNameAlias = coEngine < 2F ? "file_file_name" : "file_name";
        var latitudeAlias = coEngine < 2F ? "sys_position_lat" : "p_lat";
        var longitudeAlias = coEngine < 2F ? "sys_position_long" : "p_lon";
        var altitudeAlias = coEngine < 2F ? "sys_position_alt" : "p_alt";

        var latitude = GetDoubleValueFromDynamicBy(instance, latitudeAlias);
        var longitude = GetDoubleValueFromDynamicBy(instance, longitudeAlias);
        var altitude = GetDoubleValueFromDynamicBy(instance, altitudeAlias);

        // The server's file name is preferred, and the name from the request is used only when the
        // server value is null.
        var whatFileName = GetValueFromDynamicBy(instance, fileNameAlias);

        var attachmentStandard = new CustomAttachmentStandard(instance.Id,
            (requestData as CreateAttachments)?.FieldId ?? -1,
            (requestData as CreateAttachments)?.IsFileField ?? false,
            whatFileName ?? fileName, string.Empty, string.Empty, CustomAttachmentStatuses.Success,
            latitude, longitude, altitude);

        // The attachment is linked, and its pending-sync entry for the temporary id removed, only
        // when the parent record is found locally.
        if (parentInstance != null)
        {
            parentInstance.Attachments
                .Add(attachmentStandard);
            RemoveNeedSyncCreateAttachment(parentInstance, tempId);
        }

        // The file work runs on a background task, so the id is returned before the copy and
        // upload finish.
        Task.Factory.StartNew(() =>
        {
            // The file was saved under the temporary id; if it is not found under the parent's
            // current CiId, the path built from InitialCiId is used instead.
            var previousPath =
                PathHelper.GetOriginAttachmentSubPath(tempId, parentInstance?.CoId ?? -1, parentInstance?.CiId ?? -1,
                    fileName);
            if (!_storageManager.IsFileExist(previousPath))
            {
                Logger.Debug(
                    $"Construct previous path by initial instance id {parentInstance?.InitialCiId ?? 0}");
                previousPath =
                    PathHelper.GetOriginAttachmentSubPath(tempId, parentInstance?.CoId ?? -1,
                        parentInstance?.InitialCiId ?? -1,
                        fileName);
            }

            var newPath =
                PathHelper.GetOriginAttachmentSubPath(attachmentStandard.Id, parentInstance?.CoId ?? -1,
                    parentInstance?.CiId ?? -1,
                    fileName);

            // On copy failure it logs and stops, so the file stays at the old path and is not
            // uploaded.
            if (_storageManager.CopyFile(previousPath, newPath) < 0)
            {
                Logger.Error($"Copy attachment file from previous path '{previousPath}' " +
                             $"to the new '{newPath}' returns -1");
                return;
            }

            // The old file is deleted only after the copy succeeds.
            _storageManager.DeleteFile(previousPath);

            // The upload is tagged "co_attachment" with the new record id and stamped with the
            // current server time.
            _fileTransmissionManager.SendFile(newPath, _serverTimeProvider.CurrentTime.ToZenralixFormatString(),
                "co_attachment", instance.Id);
        });
        return attachmentStandard.Id;
    }

    /// <summary>
    /// Any failure to read or parse the value is logged and gives 0, so a missing coordinate reads
    /// as 0.
    /// </summary>
    private double GetDoubleValueFromDynamicBy(CustomInstance instance, string alias)
    {
        try
        {
            return GetValueFromDynamicBy(instance, alias).ToDouble();
        }
        catch (Exception ex)
        {
            Logger.Error("Parse to double throw " + ex.Message + " " + ex.StackTrace, ex);
            return 0D;
        }
    }

    /// <summary>
    /// Returns the temporary or server id of the failed attachment, or a new negative id, or -1.
    /// </summary>
    private int ProcessingOfResponseCreateAttachmentFail(IReply reply)
    {
        var instanceData = reply.GetParsData<CustomInstanceStandard>();
        Logger.Debug("ProcessingAttachmentFail");
        _replyParams.TryRemove(reply.Id, out var requestData);

        // With no network it returns the temporary id if the parent already holds an attachment
        // with it; otherwise it creates an offline attachment from the request.
        if (reply.Status == Statuses.NetOperation.NotConnectedToNetwork)
        {
            var instance = GetInstanceBy(
                (requestData as CreateAttachments)?.CoId ?? -1,
                (requestData as CreateAttachments)?.CiId ?? -1);
            if (instance != null &&
                instance.Attachments.Any(x => x.Id == (requestData as CreateAttachments)?.AttachmentInfo.TempId))
            {
                return (requestData as CreateAttachments)?.AttachmentInfo.TempId ?? -1;
            }

            return CreateOfflineAttachment(requestData as CreateAttachments);
        }

        // Coordinates come from the request, since the reply may carry none.
        var latitude = (requestData as CreateAttachments)?.AttachmentInfo.Latitude ?? 0.0;
        var longitude = (requestData as CreateAttachments)?.AttachmentInfo.Longitude ?? 0.0;
        var altitude = (requestData as CreateAttachments)?.AttachmentInfo.Altitude ?? 0.0;

        // A record the server did return with a positive CiId is stored locally with ErrorResponse
        // status.
        if (instanceData != null && instanceData.CiId > 0)
        {
            var coId = GetAttachmentCustomObjectId();
            AddLocalInstance(coId, instanceData, CustomInstanceStatuses.ErrorResponse);
        }

        var parentInstance = GetInstanceBy(
            (requestData as CreateAttachments)?.CoId ?? -1,
            (requestData as CreateAttachments)?.CiId ?? -1);
        // Without a local parent there is nothing to update, so it returns the server CiId or -1.
        if (parentInstance == null)
        {
            return instanceData?.CiId ?? -1;
        }

        var attachment = parentInstance.Attachments?.FirstOrDefault(x => x.Id == (requestData as CreateAttachments)?.AttachmentInfo.TempId);
        // Picks a negative id below every existing id: ids {5, -2, -3} give min(-3, 0) - 1 = -4,
        // and ids {4, 7} give min(4, 0) - 1 = -1.
        var maxId = parentInstance.Attachments?.Count > 0
            ? Math.Min(parentInstance.Attachments.Min(x => x.Id), 0) - 1
            : -1;
        CustomAttachmentStandard attachmentStandard;
        // With no server data and an existing temporary attachment, that attachment is copied with
        // ErrorResponse status; otherwise a new one is built from the request, using the server id
        // or maxId.
        if (instanceData == null && attachment != null)
        {
            attachmentStandard = new CustomAttachmentStandard(attachment) { Status = CustomAttachmentStatuses.ErrorResponse };
        }
        else
        {
            attachmentStandard = new CustomAttachmentStandard(instanceData?.Id ?? maxId,
                (requestData as CreateAttachments)?.FieldId ?? -1,
                (requestData as CreateAttachments)?.IsFileField ?? false,
                (requestData as CreateAttachments)?.AttachmentInfo.FileName ?? string.Empty, string.Empty,
                string.Empty, CustomAttachmentStatuses.ErrorResponse,
                latitude, longitude, altitude)
            {
                CoId = (requestData as CreateAttachments)?.CoId ?? -1,
                CiId = (requestData as CreateAttachments)?.CiId ?? -1,
                FileSize = (requestData as CreateAttachments)?.AttachmentInfo.FileSize ?? 0,
                ExifData = (requestData as CreateAttachments)?.AttachmentInfo.ExifData
            };
        }

        // The new attachment is added and the parent saved only when Remove reports that the old
        // attachment was taken out.
        if (parentInstance.Attachments?.Remove(attachment) ?? false)
        {
            parentInstance.Attachments?.Add(attachmentStandard);
            _model.CreateOrUpdateLocalInstance(parentInstance);
        }

        // Without server data it returns the temporary attachment's id, or maxId when none was
        // found.
        if (instanceData == null)
        {
            return attachment?.Id ?? maxId;
        }

        return instanceData.CiId;
    }
}
