/*
 * Controller contract for CustomObject metadata: lookups by coId or alias, syncs of all objects or
 * only the listed ones, clearing the local copies, a metadata archive link and the list of pending
 * object updates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.Objects.Controllers
{
    public interface ICustomObjectController : IControllerEventHandler
    {
        IList<CustomObject> GetCustomObjects();
        CustomObject GetCustomObjectBy(int coId);
        CustomObject GetCustomObjectBy(string alias);

        /// <summary>
        /// Syncs come in pairs. The plain method returns nothing, while its Sync-suffixed twin
        /// returns a ResourceOperationResult. Both default the priority to ResourcePriority.Hight.
        /// </summary>
        void SyncCustomObjects(ResourcePriority priority = ResourcePriority.Hight);
        ResourceOperationResult SyncCustomObjectsSync(ResourcePriority priority = ResourcePriority.Hight);
        void SyncSpecifiedCustomObjects(IList<int> coIds, ResourcePriority priority = ResourcePriority.Hight);
        ResourceOperationResult SyncSpecifiedCustomObjectsSync(IList<int> coIds, ResourcePriority priority = ResourcePriority.Hight);
        void ClearLocalCustomObjects();
        Task<string> GetMetaArchiveLink();
        IList<CustomObjectsUpdate> GetObjectsUpdates();
        /// <summary>
        /// NotSynced, HasNewWork and AvailableUpdates all equal NeedSyncResources (1), so any of
        /// them passes the same status.
        /// </summary>
        void UpdateStatus(int id, CustomObjectStatuses status);
    }
}
