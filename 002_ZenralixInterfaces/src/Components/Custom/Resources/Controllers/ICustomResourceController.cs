/*
 * Generic controller for a class-type resource T kept per coId. It syncs, clears and updates
 * single entries, reads entries, and exposes the read-only model.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Resources.Models;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Resources.Controllers
{
    public interface ICustomResourceController<T> : IControllerEventHandler where T : class
    {
        void SyncForCoBy(int coId);
        /// <summary>
        /// Returns a ResourceOperationResult; timeOfLastSync defaults to 0 when omitted.
        /// </summary>
        ResourceOperationResult SyncForCoBySync(int coId, long timeOfLastSync = 0);

        void ClearForCoBy(int coId);
        
        // Обновление одной записи
        void UpdateEntry(int coId, T resource);
        
        T GetEntryBy(int coId, int resourceId);
        IList<T> GetEntriesBy(int coId);

        ICustomResourceModelReadOnly<T> GetModel();
    }
}
