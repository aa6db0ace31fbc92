using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models;

/// <summary>
/// Writable side of the view model; every grid view is keyed by coId together with its conditions
/// and query string, so the same view filtered two ways is stored as two separate entries.
/// </summary>
public interface ICustomInstanceViewModel : ICustomInstanceViewModelReadOnly
{
    /// <summary>
    /// Replaces the grid views stored under this coId, conditions and query with the given list.
    /// </summary>
    public void SetGridInstanceViews(int coId, string conditions, string query, IList<CustomInstanceView> instanceViews);


    /// <summary>
    /// Query defaults to null, so a caller that stored the view with a query must pass that same
    /// query or the entry will not match.
    /// </summary>
    public void DeleteGridInstanceView(int coId, int id, string conditions, string query = null);


    /// <summary>
    /// Inserts the grid view if no entry exists for its key, otherwise overwrites the existing one.
    /// </summary>
    public void CreateOrUpdateGridInstanceView(int coId, string conditions, string query, CustomInstanceView instanceView);


    /// <summary>
    /// Sets the sync status of one grid view, found by its id, coId, conditions and query.
    /// </summary>
    public void SetStatusToGridInstanceView(int id, int coId, string conditions, string query,
        InstanceViewStatuses status);


    /// <summary>
    /// Обновляет записи в случае изменения записей во вью
    /// </summary>
    public void UpdateInstancesInView(int coId, string conditions, string query, CustomInstanceView instanceView);


    /// <summary>
    /// Обновляет запись в случае изменения в записи во вью
    /// </summary>
    public void UpdateInstanceInView(int coId, int viewId, string conditions, string query,
        Tuple<string, int, long> instance);


    /// <summary>
    /// Related views are keyed by the parent record, its CO and the linking field, as well as by
    /// the view's own id and query.
    /// </summary>
    public void SetRelatedInstanceView(long id, int coId, int parentCiId, int parentCoId, int parentFieldId,
        string query,
        CustomInstanceView instanceViewRelated);


    /// <summary>
    /// Обновляет записи в случае изменения записей в вью-ссылке
    /// </summary>
    public void UpdateInstancesInRelatedView(long id, int coId, int parentCiId, int parentCoId, int parentFieldId, string query, CustomInstanceView instanceViewRelated);


    /// <summary>
    /// Удаляет инстансы вьюх grid
    /// </summary>
    public void RemoveInstances(int coId, int viewId, string conditions, IList<int> instances);


    /// <summary>
    /// Удаляет инстансы вьюх related
    /// </summary>
    public void RemoveInstancesFromRelated(int viewId, int coId, int parentCiId, int parentCoId, int parentFieldId,
        IList<int> instances);


    /// <summary>
    /// Установить по ID, CO и ID вью для грида
    /// </summary>
    public void SetReliable(int viewId, int coId, bool isReliable);


    /// <summary>
    /// Установить по ID, CO
    /// </summary>
    public void SetReliable(int coId, bool isReliable);
}
