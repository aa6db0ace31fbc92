using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;

/// <summary>
/// Each sync method comes in a fire-and-forget form and a Sync form that returns
/// ResourceOperationResult, so the caller can inspect the outcome before reading the local store.
/// </summary>
public interface ICustomInstanceViewController : IControllerEventHandler
{
    /// <summary>
    /// Создает синхронизацию вью-ссылки с переданным жкземпляром
    /// </summary>
    /// <param name="relatedId">Записи, от которого идет синхронизация вью</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="timeSec">Время, с которого необходимо грузить записи с синхронизацией</param>
    /// <param name="groupId">Группа времени, с которой необходимо грузить записи</param>
    public void SyncRelatedInstanceViewFromServerByTime(int relatedId, int coId, int parentCiId, int parentCoId, long timeSec = 0, int groupId = 0);


    /// <summary>
    /// Создает синхронную синхронизацию вью-ссылки с переданным жкземпляром
    /// </summary>
    /// <param name="relatedId">Записи, от которого идет синхронизация вью</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="parentFieldId">ID поля, по которому идет синхронизация</param>
    /// <param name="timeSec">Время, с которого необходимо грузить записи с синхронизацией</param>
    /// <param name="groupId">Группа времени, с которой необходимо грузить записи</param>
    public ResourceOperationResult SyncRelatedInstanceViewFromServerByTimeSync(long relatedId, int coId,
        int parentCiId, int parentCoId, int parentFieldId = 0, long timeSec = 0, int groupId = 0);


    /// <summary>
    /// Создает синхронизацию вью-ссылки с переданным инстансом
    /// </summary>
    /// <param name="relatedId">Записи, от которого идет синхронизация вью</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="groupId">Идентификатор группы</param>
    /// <param name="query">Query of sql-query-template</param>
    public void SyncRelatedInstanceViewFromServerByOffset(long relatedId, int coId, int parentCiId, int parentCoId, int groupId = 0, string query = null);


    /// <summary>
    /// Создает синхронную синхронизацию вью-ссылки с переданным инстансом
    /// </summary>
    /// <param name="relatedId">Записи, от которого идет синхронизация вью</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="parentFieldId">ID поля, по которому идет синхронизация</param>
    /// <param name="groupId">Идентификатор группы</param>
    /// <param name="query">Query of sql-query-template</param>
    public ResourceOperationResult SyncRelatedInstanceViewFromServerByOffsetSync(long relatedId, int coId,
        int parentCiId, int parentCoId, int parentFieldId = 0, int groupId = 0, string query = null);


    /// <summary>
    /// Создает синхронизацию вью-ссылки, продолжающую синхронизацию с указанного инстанса. 
    /// </summary>
    /// <param name="id">Айдишник записи, из которой синхронизируем следующие</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="offset">Смещение</param>
    /// <param name="groupId">Группа времени, с которой необходимо грузить записи</param>
    public void SyncNextRelatedInstanceViewFromServerByOffset(int id, int coId, int parentCiId, int parentCoId, int offset, int groupId = 0);


    /// <summary>
    /// Создает вью-ссылку синхронно, продолжающую синхронизацию с указанного инстанса. 
    /// </summary>
    /// <param name="id">Айдишник записи, из которой синхронизируем следующие</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="parentFieldId">ID поля, по которому идет синхронизация</param>
    /// <param name="offset">Смещение</param>
    /// <param name="groupId">Группа записей, из которой синхронизируем следующие</param>
    /// <param name="query">Query of sql-query-template</param>
    public ResourceOperationResult SyncNextRelatedInstanceViewFromServerByOffsetSync(long id, int coId, int parentCiId,
        int parentCoId, int parentFieldId, int offset, int groupId = 0, string query = null);


    /// <summary>
    /// Starts a time-paged sync of several grid views of one CO; conditions filter the records and
    /// limit caps how many are fetched per view.
    /// </summary>
    public void SyncInstanceViewsFromServerByTime(int coId, IList<int> viewsIds, string conditions, int limit);


    /// <summary>
    /// Blocking variant of the multi-view time sync; returns one result for the whole batch.
    /// </summary>
    public ResourceOperationResult SyncInstanceViewsFromServerByTimeSync(int coId, IList<int> viewsIds, string conditions, int limit);


    /// <summary>
    /// Blocking time-paged sync of a single grid view.
    /// </summary>
    public ResourceOperationResult SyncInstanceViewFromServerByTimeSync(int coId, int viewId, string conditions, int limit);


    /// <summary>
    /// Starts an offset-paged sync of several grid views of one CO.
    /// </summary>
    public void SyncInstanceViewsFromServerByOffset(int coId, IList<int> viewsIds, string conditions, int limit);


    /// <summary>
    /// Blocking variant of the multi-view offset sync.
    /// </summary>
    public ResourceOperationResult SyncInstanceViewsFromServerByOffsetSync(int coId, IList<int> viewsIds, string conditions, int limit);


    /// <summary>
    /// Начинает синхронизацию вью из сервера
    /// за передаваемые даты
    /// </summary>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="viewId">ID Вью</param>
    /// <param name="conditions">Фильтрация</param>
    /// <param name="limit">Лимит</param>
    public ResourceOperationResult SyncInstanceViewFromServerByOffsetSync(int coId, int viewId, string conditions, string query, int limit);


    /// <summary>
    /// Начинает синхронизацию следующих инстансов от последнего выгруженного
    /// за передаваемые даты
    /// </summary>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="viewId">ID Вью</param>
    /// <param name="conditions">Фильтрация</param>
    /// <param name="groupId">Группа</param>
    public void SyncNextInstancesOfViewFromServerByTime(int coId, int viewId, string conditions = null, int groupId = 0);

        
    /// <summary>
    /// Асинхронно подгружает следующие инстансы от последнего выгруженного
    /// за передаваемые даты синхронно
    /// </summary>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="viewId">ID Вью</param>
    /// <param name="conditions">Фильтрация</param>
    /// <param name="groupId">Группа</param>
    public ResourceOperationResult SyncNextInstancesOfViewFromServerByTimeSync(int coId, int viewId, string conditions = null, int groupId = 0);
        
    /// <summary>
    /// Начинает синхронизацию следующих инстансов от последнего выгруженного
    /// за передаваемые даты
    /// </summary>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="viewId">ID Вью</param>
    /// <param name="conditions">Фильтрация</param>
    /// <param name="groupId">Группа</param>
    public void SyncNextInstancesOfViewFromServerByOffset(int coId, int viewId, string conditions = null, int groupId = 0);
        
    /// <summary>
    /// Подгружает следующие инстансы от последнего выгруженного
    /// за передаваемые даты синхронно
    /// </summary>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="viewId">ID Вью</param>
    /// <param name="conditions">Фильтрация</param>
    /// <param name="groupId">Группа</param>
    /// <param name="query">Query of sql-query-template</param>
    public ResourceOperationResult SyncNextInstancesOfViewFromServerByOffsetSync(int coId, int viewId,
        string conditions = null,
        string query = null, int groupId = 0);


    /// <summary>
    /// Возвращает Вью-ссылку, которая отображается у указанного инстанса
    /// </summary>
    /// <param name="id">Айдишник записи, для которой отображается вью</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="parentFieldId">ID поля, по которому идет синхронизация</param>
    /// <param name="query">Query of sql-query-template</param>
    /// <param name="timeSec">Время, с которого необходимо грузить записи с синхронизацией</param>
    public CustomInstanceView GetRelatedInstanceView(int id, int coId, int parentCiId, int parentCoId, int parentFieldId = 0, string query = null, long timeSec = 0);


    /// <summary>
    /// Возвращает Вью-ссылки, который отображается у указанного инстанса по указанному полю CO
    /// </summary>
    /// <param name="id">Айдишник записи, для которой отображается вью</param>
    /// <param name="coId">ID CO вью (viewId)</param>
    /// <param name="parentCiId">ID записи, от которого идет синхронизация</param>
    /// <param name="parentCoId">ID CO записи, от которого идет синхронизация</param>
    /// <param name="query">Query of sql-query-template</param>
    /// <param name="timeSec">Время, с которого необходимо грузить записи с синхронизацией</param>
    public IList<CustomInstanceView> GetRelatedInstanceViews(int id, int coId, int parentCiId, int parentCoId, string query = null, long timeSec = 0);


    /// <summary>
    /// Возвращает Вью-грид для указанного CO
    /// </summary>
    /// <param name="coId">ID CO</param>
    /// <param name="viewId">ID Вью</param>
    /// <param name="conditions">Фильтрация</param>
    /// <param name="query">Query of sql-query-template</param>
    public CustomInstanceView GetInstanceView(int coId, int viewId, string conditions = null, string query = null);


    /// <summary>
    /// Возвращает инстансы из вью
    /// </summary>
    public IList<CustomInstanceViewGroup> GetInstancesFromView(int coId, int viewId, long timeSec = 0);


    /// <summary>
    /// Возвращает инстансы из вью по группе времени
    /// </summary>
    public IList<CustomInstanceViewGroupItem> GetInstancesFromView(int coId, int viewId, int groupId, long timeSec = 0);


    /// <summary>
    /// Получает инстансы из вьюх
    /// </summary>
    public IList<int> GetInstancesFromViews(int coId);


    /// <summary>
    /// Добавляет инстанс во вью
    /// </summary>
    public void AddInstance(int coId, int viewId, Tuple<string, int, long> instance);


    /// <summary>
    /// Добавляет несколько инстансов в грид-вью данного CO
    /// </summary>
    public void AddInstances(int coId, int viewId, IList<Tuple<string, int, long>> instances);


    /// <summary>
    /// Добавляет несколько инстансов в related-вью данного CO
    /// </summary>
    public void AddInstancesToRelated(int viewId, int coId, int parentCiId, int parentCoId, int parentFieldId, List<Tuple<string, int, long>> instances);


    /// <summary>
    /// Удаляет инстансы во вью
    /// </summary>
    public void RemoveInstances(int coId, int viewId, IList<int> instances);


    /// <summary>
    /// Удаляет несколько инстансов в related-вью данного CO
    /// </summary>
    public void RemoveInstancesFromRelated(int viewId, int coId, int parentCiId, int parentCoId, int parentFieldId, IList<int> instances);


    /// <summary>
    /// Устанавливает флаг надежности по указанному ID, CO и ID вью
    /// </summary>
    public void SetReliable(int coId, int viewId, bool isReliable);


    /// <summary>
    /// Устанавливает флаг надежности по указанному ID, CO
    /// </summary>
    public void SetReliable(int coId, bool isReliable);
}
