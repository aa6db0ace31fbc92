using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers;

/// <summary>
/// Контроллер для коллекций
/// </summary>
public interface ICustomInstanceController : IControllerEventHandler
{
    /// <summary>
    /// Синхронизирует список инстансов полей с сервером
    /// </summary>
    public void SyncInstancesFor(IList<int> ids, int coId, int limit);

    /// <summary>
    /// Blocking form of SyncInstancesFor; returns the request outcome. A limit of 0 or less
    /// fetches in the controller's own page size.
    /// </summary>
    public ResourceOperationResult SyncInstancesForSync(IList<int> ids, int coId, int limit = 0);

    /// <summary>
    /// Syncs records of several COs in one call, keyed by CO id; limit caps the fetch.
    /// </summary>
    public ResourceOperationResult SyncInstancesForV2Sync(IDictionary<int, IList<int>> coIdToInstanceIds, int limit);

    /// <summary>
    /// Предоставляет временной список инстансов полей
    /// </summary>
    public IList<CustomInstance> GetUpdateInstancesByDate(int coId, long time = 0, RequestDirection direction = RequestDirection.Up,
        string conditions = null);


    /// <summary>
    /// Предоставляет временной список инстансов полей
    /// </summary>
    public ResourceOperationResult<IList<CustomInstance>> GetUpdateInstancesByDateV2(int coId, long time = 0,
        RequestDirection direction = RequestDirection.Up, string conditions = null);


    /// <summary>
    /// Предоставляет временной список удаленных инстансов полей
    /// </summary>
    public IList<int> GetDeletedInstances(int coId, IList<int> ids);


    /// <summary>
    /// Предоставляет временной список удаленных инстансов полей
    /// </summary>
    public ResourceOperationResult<IList<int>> GetDeletedInstancesByDateV2(int coId, long time = 0,
        RequestDirection direction = RequestDirection.Up);


    /// <summary>
    /// Предоставляет временной список архивов, содержащих снимки записей
    /// </summary>
    public IList<string> GetInstancesArchives(int coId, long time, RequestSyncType syncType);


    /// <summary>
    /// Предоставляет необходимые инстансы
    /// </summary>
    public IList<CustomInstance> GetSpecifiedInstances(IList<CustomInstance> instances);


    /// <summary>
    /// Returns the records of one CO whose ids are in the list.
    /// </summary>
    public IList<CustomInstance> GetSpecifiedInstances(IList<int> ids, int coId);


    /// <summary>
    /// Возвращает указанные инстансы у которых в createViewId указана данное
    /// </summary>
    public IList<CustomInstance> GetSpecifiedInstances(int coId, int createdViewId);


    /// <summary>
    /// Returns the records of the CO that were created locally and not yet sent to the server.
    /// </summary>
    public IList<CustomInstance> GetNotSyncInstances(int coId);


    /// <summary>
    /// Предоставляет инстанс по ModelId из базы
    /// </summary>
    public CustomInstance GetInstanceBy(int coId, int ciId);


    /// <summary>
    /// Предоставляет инстанс от InstanceValueHolder
    /// </summary>
    public CustomInstance GetInstanceBy(CustomInstanceValueHolder holder);


    /// <summary>
    /// Предоставляет модель
    /// </summary>
    public ICustomInstanceModelReadOnly GetModel();


    /// <summary>
    /// Удаляет инстанс
    /// </summary>
    public ResourceOperationResult DeleteInstanceSync(CustomInstance instance);


    /// <summary>
    /// Удаляет инстанс по ModelId из базы
    /// </summary>
    public ResourceOperationResult DeleteInstanceSync(int coId, int ciId);


    /// <summary>
    /// Удаляет инстанс локально, по ModelId из базы
    /// </summary>
    public void DeleteInstanceLocally(int coId, int ciId);


    /// <summary>
    /// Удаляет инстанс по ModelId из базы
    /// </summary>
    public void DeleteInstance(int coId, int ciId);


    /// <summary>
    /// Обновить инстанс
    /// </summary>
    public ResourceOperationResult UpdateInstanceSync(CustomInstance instance, int parentCoId = 0,
        int parentCiId = 0);


    /// <summary>
    /// Обновляет инстанс, делая синхронный http-запрос
    /// </summary>
    public ResourceOperationResult UpdateInstanceSync(int ciId, int coId, int parentCoId = 0, int parentCiId = 0);


    /// <summary>
    /// Обновляет инстанс, обновляет вью
    /// </summary>
    public void UpdateInstance(int ciId, int coId, int parentCoId = 0, int parentCiId = 0);


    /// <summary>
    /// Sends only the given field values; priority defaults to Hight.
    /// </summary>
    public ResourceOperationResult UpdateInstanceSync(int ciId, int coId, IList<CustomFieldValueHolder> fields,
        int parentCoId = 0, int parentCiId = 0, ResourcePriority priority = ResourcePriority.Hight);


    /// <summary>
    /// Runs an action on a record and waits for its result.
    /// </summary>
    public CustomActionResult ActionExecutionSync(InstanceActionExecution requestData);


    /// <summary>
    /// Runs a global action identified by its type name.
    /// </summary>
    public CustomActionResult GlobalActionExecutionSync(string type);


    /// <summary>
    /// The parent and created-view ids default to 0 when the record is not created from within
    /// another record or view.
    /// </summary>
    public ResourceOperationResult CreateInstanceSync(CustomInstance instance, int parentCoId = 0,
        int parentCiId = 0, int parentFieldId = 0, int createdViewId = 0);


    /// <summary>
    /// With saveToDb false, the new draft is returned without being written to the local store.
    /// </summary>
    public CustomInstance CreateLocalInstance(int coId, int createdViewId = 0, int parentCoId = 0, int parentCiId = 0, bool saveToDb = true);


    /// <summary>
    /// Синхронный запрос на автокомплит
    /// </summary>
    public IList<CustomReferenceInstance> GetAutocompleteInstancesSync(int coId, int ciId, IList<IAutocompleteDynamicParam> dynParams,
        int fieldId, int referenceCoId, int referenceViewId, string input, int offset, int limit);

    /// <summary>
    /// Stores an attachment locally against a record that has not been sent yet, so it can be
    /// uploaded later.
    /// </summary>
    public void CreateNotSyncedAttachment(CustomInstance instance, AttachmentInfo attachmentInfo);
    
    /// <summary>
    /// fieldId and isFileField are used when the file belongs to a file field rather than the
    /// record's general attachments.
    /// </summary>
    public void CreateAttachment(int coId, int ciId, AttachmentInfo attachmentInfo, int fieldId=0, bool isFileField=false);


    /// <summary>
    /// With localCreate set, the attachment is also saved to the local store.
    /// </summary>
    public ResourceOperationResult CreateAttachmentSync(int coId, int ciId, AttachmentInfo attachmentInfo, int fieldId=0, bool isFileField=false, bool localCreate=false);

    /// <summary>
    /// Copies an existing server attachment onto the given record.
    /// </summary>
    public ResourceOperationResult DuplicateAttachmentSync(int coId, int ciId, int attachmentId, int fieldId = 0);
    /// <summary>
    /// Links an existing attachment to the record without copying it.
    /// </summary>
    public ResourceOperationResult LinkAttachmentSync(int coId, int ciId, int attachmentId, int fieldId = 0);

    /// <summary>
    /// Removes an attachment from the record without waiting for the result.
    /// </summary>
    public void DeleteAttachment(int id, int coId, int ciId);

    /// <summary>
    /// Blocking form of the attachment delete.
    /// </summary>
    public ResourceOperationResult DeleteAttachmentSync(int id, int coId, int ciId);

    /// <summary>
    /// Adds a comment to the record without waiting; fieldId 0 means the comment is not tied to a
    /// field.
    /// </summary>
    public void CreateComments(int coId, int ciId, string comment, int fieldId = 0);

    /// <summary>
    /// Blocking form of comment creation.
    /// </summary>
    public ResourceOperationResult CreateCommentsSync(int coId, int ciId, string comment, int fieldId = 0);

    /// <summary>
    /// Fetches the reference parameters of a field from the server.
    /// </summary>
    public IReferenceDynamicParam GetReferenceFieldSync(int coId, int resourceId, int fieldId);

    /// <summary>
    /// Fetches the journal entries of a field for one record.
    /// </summary>
    public IList<IJournalDynamicParam> GetJournalFieldSync(int coId, int ciId, int fieldId);

    /// <summary>
    /// Deletes a local draft that has not been synced.
    /// </summary>
    public void DeleteNotSyncInstance(int coId, int ciId);

    /// <summary>
    /// Returns records within radius rad of the given point.
    /// </summary>
    public IList<CustomInstance> GetNearestInstancesBy(int coId, double lat, double lon, double alt, double rad);

    /// <summary>
    /// Returns the attachments of the CO that are waiting to be uploaded.
    /// </summary>
    public IList<CustomAttachment> GetNeedSyncAttachments(int coId);

    /// <summary>
    /// Deletes the attachments of the record from the local store only.
    /// </summary>
    public void DeleteLocalAttachments(int coId, int ciId);

    /// <summary>
    /// Detaches the attachment from its record.
    /// </summary>
    public void Unlink(CustomAttachment attachment);

    /// <summary>
    /// Deletes the local data of the listed records.
    /// </summary>
    public void ClearInstancesData(int coId, IList<int> ciIds);

    /// <summary>
    /// Sends the unsent comments of one record.
    /// </summary>
    public ResourceOperationResult SendNotSyncCommentsSync(int coId, int ciId);
    /// <summary>
    /// Sends the unsent comments of every record in the CO.
    /// </summary>
    public ResourceOperationResult SendNotSyncCommentsSync(int coId);


    /// <summary>
    /// Server search for linked records, paged by offset and limit, with input matched against
    /// searchFields.
    /// </summary>
    public IList<CustomReferenceInstance> GetRtlInstancesSync(int coId, int ciId, int fieldId, int formId,
        IList<IAutocompleteDynamicParam> dynamicParams, string input, string searchFields, int offset, int limit);
    /// <summary>
    /// Writes a single field value; visibleValue is the text displayed, which may differ from the
    /// stored value.
    /// </summary>
    public void SetCustomFieldValue(int coId, int ciId, int dynParamId, CustomFieldType fieldType, string fieldValue,
        string visibleValue);
    /// <summary>
    /// Writes several field values to the record at once.
    /// </summary>
    public void SetCustomFieldsValues(int coId, int ciId, IList<CustomFieldValueHolder> fields);
    /// <summary>
    /// By default marks the record as Editing and inserted; errMsg stores a failure message.
    /// </summary>
    public void SetStates(int coId, int ciId,
        CustomInstanceStatuses status = CustomInstanceStatuses.Editing, bool inserted = true, string errMsg = null);
    
    /// <summary>
    /// Fetches the server's pending-update summary for each CO.
    /// </summary>
    public ResourceOperationResult<IList<CustomInstancesUpdate>> GetInstancesUpdates();
    /// <summary>
    /// Records how far the updates of a CO have been pulled and how many records came in.
    /// </summary>
    public void SetInstancesUpdate(int coId, long time, int count, CustomInstancesUpdateStatuses status = CustomInstancesUpdateStatuses.Synced);

    /// <summary>
    /// Reports whether records of this CO may be saved locally.
    /// </summary>
    public bool CanSaveRecordsFor(int coId);

    /// <summary>
    /// With locally set, only the local store is searched; otherwise the server is searched.
    /// </summary>
    public IList<CustomInstance> Find(int coId, IDictionary<string, object> searchParams,
        bool locally = false);


    /// <summary>
    /// Returns the full sync scope, with hashes, for each requested scope, so changed records can
    /// be found.
    /// </summary>
    public IList<CSyncScopeFull> GetInstancesHashes(IList<CSyncScope> ids);


    /// <summary>
    /// Fills predefined field values on a record.
    /// </summary>
    public void SetPredefinedFields(int coId, int ciId);
}
