/*
 * Read-only and writable views of a per-coId store of T. The writable view adds bulk set, clear
 * and single-entry update.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Resources.Models
{
    public interface ICustomResourceModelReadOnly<T> where T : class
    {
        T GetEntryBy(int coId, int resourceId);
        IList<T> GetEntriesBy(int coId);
        /// <summary>
        /// Returns a string hash per coId.
        /// </summary>
        string GetHash(int coId);
    }

    public interface ICustomResourceModel<T> : ICustomResourceModelReadOnly<T> where T : class
    {
        void SetEntries(int coId, IList<T> entries);
        void ClearForCoBy(int coId);
        
        // Обновление одной записи
        void UpdateEntry(int coId, T resource);
    }
}
