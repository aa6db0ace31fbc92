/*
 * Controller contract for the user list, built on IControllerEventHandler. It reads all users or
 * one by id, and has two sync entry points. SyncUsers returns nothing to the caller, while
 * SyncUsersSync hands back a ResourceOperationResult.
 */
using System.Collections.Generic;

using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Users.Models.Beans;

namespace Zenralix.Interfaces.Components.Users.Controllers
{
    public interface IUserController : IControllerEventHandler
    {
        IList<IUser> GetUsers();
        IUser GetUserBy(int id);
        void SyncUsers();
        ResourceOperationResult SyncUsersSync();
    }
}
