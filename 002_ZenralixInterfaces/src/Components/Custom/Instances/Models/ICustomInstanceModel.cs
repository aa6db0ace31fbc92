using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models;

/// <summary>
/// Модель для обработки данных CustomInstance.
/// </summary>
public interface ICustomInstanceModel : ICustomInstanceModelReadOnly
{
    /// <summary>
    /// Действие, которое необходимо выполнить после сохранения инстанса.
    /// </summary>
    public Action<CustomInstance> AfterSaveInstanceAction { get; set; }


    /// <summary>
    /// Действие, которое необходимо выполнить после удаления аттачмента.
    /// </summary>
    public Action<CustomAttachment> AfterDeleteAttachmentAction { get; set; }


    /// <summary>
    /// Создает локальные инстансы
    /// </summary>
    /// <param name="status">Устанавливает статус</param>
    public void SetLocalInstances(int coId, IList<CustomInstance> instances, CustomInstanceStatuses status =
        CustomInstanceStatuses.NotDefined);


    /// <summary>
    /// Создает локальный инстанс
    /// </summary>
    public void AddLocalInstance(int coId, CustomInstance instance,
        CustomInstanceStatuses status = CustomInstanceStatuses.NotDefined);


    /// <summary>
    /// Удаляет локальный инстанс
    /// </summary>
    public void DeleteLocalInstance(int coId, int ciId);


    /// <summary>
    /// Удаляет локальный не синхронный инстанс
    /// </summary>
    public void DeleteNotSyncLocalInstance(int coId, int ciId);


    /// <summary>
    /// Обновляет статус локального инстанса
    /// </summary>
    public void UpdateStatus(int coId, int ciId, CustomInstanceStatuses status);


    /// <summary>
    /// Обновляет время обновления инстанса
    /// </summary>
    public void UpdateLastModificationTime(int coId, int ciId, long time);


    /// <summary>
    /// Обновляет сообщение инстанса
    /// </summary>
    public void UpdateMessage(int coId, int ciId, string message);


    /// <summary>
    /// Создает или обновляет локальный инстанс
    /// </summary>
    public void CreateOrUpdateLocalInstance(CustomInstance instance);


    /// <summary>
    /// Создает локальный инстанс
    /// </summary>
    public CustomInstance CreateLocalInstance(int coId, bool saveToDb = true);


    /// <summary>
    /// Обновляет статус аттачмента. 
    /// </summary>
    public void SetAttachmentStatus(CustomAttachment attachment, CustomAttachmentStatuses status);


    /// <summary>
    /// Удаляет аттачменты инстанса с указанным статусом
    /// </summary>
    public void DeleteAttachmentsBy(int coId, int ciId, CustomAttachmentStatuses status);

    /// <summary>
    /// Отвязывает аттачмент у записи
    /// </summary>
    public void Unlink(CustomAttachment attachment);

    /// <summary>
    /// Deletes the local data of the listed records of the CO.
    /// </summary>
    public void ClearInstancesData(int coId, IList<int> ciIds);

    /// <summary>
    /// Stores journal entries for one field of a record.
    /// </summary>
    public void InsertJournals(int coId, int ciId, int fieldId, IList<IJournalDynamicParam> records);

    /// <summary>
    /// Deletes one comment of the record by its id.
    /// </summary>
    public void DeleteComment(int coId, int ciId, int id);
    
    /// <summary>
    /// Saves the update progress of a CO.
    /// </summary>
    public void SetInstancesUpdate(CustomInstancesUpdate update);

    /// <summary>
    /// Reports whether records of this CO may be saved locally.
    /// </summary>
    public bool CanSaveRecordsFor(int coId);
}
