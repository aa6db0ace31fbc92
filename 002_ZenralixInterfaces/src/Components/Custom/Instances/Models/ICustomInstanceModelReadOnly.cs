using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models;

public interface ICustomInstanceModelReadOnly
{
    /// <summary>
    /// Предоставляет список инстансов коллекций из локальной базы данных
    /// </summary>
    public IList<CustomInstance> GetSpecifiedLocalInstances(IList<int> ids, int coId);

    /// <summary>
    /// Fills the given records from the local store.
    /// </summary>
    public IList<CustomInstance> GetSpecifiedLocalInstances(IList<CustomInstance> instances);


    /// <summary>
    /// Returns the local records created from the given view.
    /// </summary>
    public IList<CustomInstance> GetSpecifiedLocalInstances(int coId, int createdViewId);


    /// <summary>
    /// Получает все инстансы
    /// </summary>
    public IList<CustomInstance> GetLocalInstancesBy(int coId);


    /// <summary>
    /// Получает все новые инстансы
    /// </summary>
    public IList<CustomInstance> GetNotSyncLocalInstances(int coId);


    /// <summary>
    /// Предоставляет список модельных ids коллекций, отвечающих условиям фильтра
    /// </summary>
    public IList<int> GetLocalInstancesBy(int coId, IList<ICondition> conditions);


    /// <summary>
    /// Предоставляет инстанс по ciId из локальной базы данных
    /// </summary>
    public CustomInstance GetLocalInstanceBy(int coId, int ciId);


    /// <summary>
    /// Предоставляет последний созданный локально
    /// </summary>
    public CustomInstance GetLastSubmitted(int coId);


    /// <summary>
    /// Возвращает аттачменты по CO
    /// </summary>
    public IList<CustomAttachment> GetAttachmentsBy(int coId);


    /// <summary>
    /// Возвращает аттачмент по ссылке на файл
    /// </summary>
    public CustomAttachment GetAttachmentBy(string fileName);


    /// <summary>
    /// Предоставляет аттачменты для выгрузки в сервер.
    /// </summary>
    public IList<CustomAttachment> GetNeedSyncAttachments(int coId);

    /// <summary>
    /// Returns the stored journal entries of a field.
    /// </summary>
    public IList<IJournalDynamicParam> GetJournals(int coId, int ciId, int fieldId);

    /// <summary>
    /// Returns the record's comments that have not been sent.
    /// </summary>
    public IList<CustomComment> GetNotSyncComments(int coId, int ciId);

    /// <summary>
    /// Returns the unsent comments across the whole CO.
    /// </summary>
    public IList<CustomComment> GetNotSyncComments(int coId);
    
    /// <summary>
    /// Returns the stored update progress of the CO.
    /// </summary>
    public CustomInstancesUpdate GetInstancesUpdate(int coId);

    /// <summary>
    /// Searches the local store only.
    /// </summary>
    public IList<CustomInstance> FindLocally(int coId, IDictionary<string, object> searchParams);
}
