/*
 * Writes a presave snapshot of the current form through the presave resource. Each form item
 * becomes a PresaveInstanceField, and each tab is stored with its sections, which list only their
 * items' field aliases. The status of an earlier presave with the same object, instance and parent
 * is kept; if there is none, the status is new_. After the insert, if the instance counts as new,
 * the other new-instance presaves under the same parent field are deleted. SaveForm runs this on a
 * task without waiting, while SaveFormSync runs it on the caller's thread.
 */
using System.Linq;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard;

public class CustomObjectFormSaveOperation : ICustomObjectFormSaveOperation
{
  private readonly IPresaveInstanceResource _presaveInstanceResource;
  private readonly ICustomObjectFormPresenterData _formData;
  private readonly IRemoteSettingsController _remoteSettingsController;

  public CustomObjectFormSaveOperation(IPresaveInstanceResource presaveInstanceResource, ICustomObjectFormPresenterData formPresenterData, IRemoteSettingsController remoteSettingsController)
  {
    _presaveInstanceResource = presaveInstanceResource;
    _formData = formPresenterData;
    _remoteSettingsController = remoteSettingsController;
  }

  public void SaveForm()
  {
    // The task is neither returned nor awaited, so the caller moves on before the presave is
    // written, and any exception stays inside the task.
    Task.Factory.StartNew(UpdatePresave);
  }

  public void SaveFormSync()
  {
    UpdatePresave();
  }

  private void UpdatePresave()
  {
    var presaveFields = new List<PresaveInstanceField>();
    // ToList walks a copy of the item list. A null FieldVisibleValues is stored as an empty list
    // rather than null.
    _formData.FormItems.ToList().ForEach(item =>
    {
      presaveFields.Add(new PresaveInstanceField
      {
        FieldId = item.Id,
        FieldName = item.FieldName,
        InitialFieldName = item.InitialFieldName,
        FieldValue = item.FieldValue,
        FieldVisibleValue = item.FieldVisibleValue,
        FieldVisibleValues = item.FieldVisibleValues ?? new List<string>(),
        FieldType = item.FieldType,
        FieldSubType = item.FieldSubType,
        IsOnlyDate = item.IsOnlyDate,
        IsComment = item.IsComment,
        IsVideo = item.IsVideo,
        IsPhoto = item.IsPhoto,
        IsSignature = item.IsSignature,
        IsBarcode = item.IsBarcode,
        IsEnabled = item.IsEnabled,
        IsRequired = item.IsRequired,
        IsVisible = item.IsVisible,
        EnabledScript = item.EnabledScript,
        RequiredScript = item.RequiredScript,
        VisibleScript = item.VisibleScript,
        IsAttachmentChanged = item.IsAttachmentChanged,
        IsAttachmentEnabled = item.IsAttachmentEnabled,
        IsCommentEnabled = item.IsCommentEnabled,
      });
    });

    // The tab Type is stored as its description string. Sections keep only FieldAlias references,
    // so field values live solely in presaveFields.
    var presaveFormTabs = _formData.FormTabs.Select(x => new PresaveFormTab
    {
      Title = x.Title,
      Alias = x.Alias,
      IsVisible = x.IsVisible,
      Type = x.Type.GetDescription(),
      Sections = x.FormSections.Select(y => new PresaveFormSection
      {
        Title = y.Title,
        Alias = y.Alias,
        IsVisible = y.IsVisible,
        FormItems = y.FormItems.Select(z => z.FieldAlias).ToList()
      }).ToList()
    }).ToList();

    // Get may return several presaves for this object and instance; only the one whose parent
    // object and parent instance both match supplies the status. With no match, or a null status,
    // new_ is used, so re-saving keeps an existing status.
    var presaveStatus = _presaveInstanceResource.Get(_formData.ObjectId, _formData.InstanceId)
                            .FirstOrDefault(x => x.ParentCoId == _formData.ParentCoId && x.ParentCiId == _formData.ParentCiId)?.Status
                        ?? PresaveStatuses.new_;

    _presaveInstanceResource.Insert(new PresaveInstance
    {
      CoId = _formData.ObjectId,
      CiId = _formData.InstanceId,
      ViewId = _formData.ViewId,
      ParentCoId = _formData.ParentCoId,
      ParentCiId = _formData.ParentCiId,
      ParentFieldId = _formData.ParentFieldId,
      Fields = presaveFields,
      Tabs = presaveFormTabs,
      Status = presaveStatus
    });

    // Runs after Insert, so the presave just written for the current InstanceId is the one that
    // survives the cleanup.
    ClearPreviousPresaversForNewInstances();
  }

  /// <summary>
  /// Removes every new-instance presave for the same object and parent link except the current
  /// instance. The result is a single pending presave for a new child record.
  /// </summary>
  private void ClearPreviousPresaversForNewInstances()
  {
    if (!IsInstanceNew())
    {
      return;
    }

    var newInstances = _presaveInstanceResource.GetNewInstances(
      _formData.ObjectId,
      _formData.ParentCoId,
      _formData.ParentCiId,
      _formData.ParentFieldId
    );

    foreach (var newInstance in newInstances)
    {
      if (newInstance == _formData.InstanceId)
      {
        continue;
      }

      _presaveInstanceResource.Delete(
        _formData.ObjectId,
        newInstance,
        _formData.ParentCoId,
        _formData.ParentCiId,
        _formData.ParentFieldId
      );
    }
  }

  /// <summary>
  /// Example: with CoEngine 2 the instance is new while Inserted is false. With CoEngine 1,
  /// including the fallback, it is new only when InstanceId is negative, so -3 counts as new and 15
  /// does not.
  /// </summary>
  private bool IsInstanceNew()
  {
    var isOnCo = GetCoEngine() > 1;
    return (isOnCo && !_formData.Inserted) || (!isOnCo && _formData.InstanceId < 0);
  }

  /// <summary>
  /// Any exception while reading remote settings yields 1, which selects the negative-InstanceId
  /// rule in IsInstanceNew.
  /// </summary>
  private float GetCoEngine()
  {
    try
    {
      return _remoteSettingsController.GetRemoteSettings().CoEngine;
    }
    catch (Exception)
    {
      return 1;
    }
  }
}
