/*
 * Generic per-coId storage for resource rows of type T, addressed by integer resource id or by
 * alias. Both inserts record a timeOfLastSync.
 */
using System.Collections.Generic;
namespace Zenralix.Interfaces.Components.Custom.Resources.Models.Dao
{
    public interface ICustomResourceDao<T> where T : class
    {
        void Insert(T data, int coId, long timeOfLastSync);
        void InsertAll(IList<T> data, int coId, long timeOfLastSync);

        T Get(int resourceId, int coId);
        T Get(string resourceAlias, int coId);
        
        void Remove(int resourceId, int coId);
        /// <summary>
        /// This overload takes only a coId, so it covers that coId's rows rather than a single
        /// resource.
        /// </summary>
        void Remove(int coId);
        
        IList<T> GetList(int coId);
        
        void ClearTable();
    }

    /// <summary>
    /// Exposes an integer PrKey for resource DTOs.
    /// </summary>
    public interface ICustomResourceDto
    {
        int PrKey { get; }
    }
}
