using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Resources.Standard.Models;

/// <summary>
/// Base model for per-object resources. It keeps nothing in memory: every read goes to the DAO, so
/// any number of model instances over the same DAO see the same entries. Replacing the entries of
/// an object records the object's current hash for this resource, which the object sync compares
/// with the server's.
/// </summary>
public abstract class CustomResourceModelStandard<T> : ICustomResourceModel<T> where T : CustomResource
{
    private readonly ICustomResourceDao<T> _dao;
    private readonly IMetaInfoModel _coInfoModel;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    protected CustomResourceModelStandard(ICustomResourceDao<T> dao, IMetaInfoModel coInfoModel,
        IServerTimeProviderReadOnly serverTimeProvider)
    {
        _dao = dao;
        _coInfoModel = coInfoModel;
        _serverTimeProvider = serverTimeProvider;
    }

    /// <summary>
    /// Name under which the hash of this resource is stored per object.
    /// </summary>
    protected abstract string ResourceName { get; }

    /// <summary>
    /// This resource's hash among the object's hashes.
    /// </summary>
    protected abstract string GetResourceHash(CustomObject.ListHash hashes);

    /// <summary>
    /// One replacement of this resource's entries at a time, whichever model instance makes it,
    /// and no read between its removal and its insertion.
    /// </summary>
    private static readonly object EntriesLocker = new();

    public void SetEntries(int coId, IList<T> entries)
    {
        lock (EntriesLocker)
        {
            // Remove before insert, so the object ends up with exactly the given entries.
            _dao.Remove(coId);
            _dao.InsertAll(entries ?? new List<T>(), coId, TimeOfLastSync());

            // The hash is read from the stored object after the entries are in place.
            _coInfoModel.SaveHash(coId, ResourceName, GetResourceHash(_coInfoModel.GetHashes(coId)));
        }
    }

    public void ClearForCoBy(int coId)
    {
        _dao.Remove(coId);
    }

    public void UpdateEntry(int coId, T resource)
    {
        lock (EntriesLocker)
        {
            _dao.Remove(resource.Id, coId);
            _dao.Insert(resource, coId, TimeOfLastSync());
        }
    }

    public T GetEntryBy(int coId, int resourceId)
    {
        lock (EntriesLocker)
        {
            return _dao.Get(resourceId, coId);
        }
    }

    public IList<T> GetEntriesBy(int coId)
    {
        lock (EntriesLocker)
        {
            return _dao.GetList(coId);
        }
    }

    public string GetHash(int coId)
    {
        return _coInfoModel.GetHash(coId, ResourceName);
    }

    /// <summary>
    /// Server time in whole seconds, the unit of the sync service's time of last sync, which the
    /// controller compares with the stored Hash column.
    /// </summary>
    private long TimeOfLastSync()
    {
        return _serverTimeProvider.CurrentTime.Ticks / TimeSpan.TicksPerSecond;
    }
}
