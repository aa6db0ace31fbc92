/*
 * Controller for per-object privileges. It offers unconditional syncs and IfNeed syncs, each with
 * a Sync-suffixed twin that returns a ResourceOperationResult, plus lookups of all privileges or
 * of one by coId.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Controllers
{
    public interface ICustomPrivilegeController : IControllerEventHandler
    {
        void SyncCustomPrivileges(ResourcePriority priority = ResourcePriority.Hight);
        ResourceOperationResult SyncCustomPrivilegesSync(ResourcePriority priority = ResourcePriority.Hight);
        
        void SyncCustomPrivilegesIfNeed(ResourcePriority priority = ResourcePriority.Hight);
        ResourceOperationResult SyncCustomPrivilegesIfNeedSync(ResourcePriority priority = ResourcePriority.Hight);
        
        IList<CustomPrivilege> GetCustomPrivileges();
        CustomPrivilege GetCustomPrivilegeBy(int coId);
    }
}
