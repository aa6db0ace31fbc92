/*
 * Describes the sync state of one service resource for display: the resource, its status, and a
 * heading and detail text. All values are fixed by the constructor.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;

namespace Zenralix.Interfaces.Presenters.ServerSync.Beans
{
    public class ServerSyncItem
    {
        public ServerSyncItem(ServiceStateResource resource,
            ServerSyncStatus status,
            string heading,
            string details)
        {
            Resource = resource;
            Status = status;
            Heading = heading;
            Details = details;
        }

        public ServiceStateResource Resource { get; }
        public ServerSyncStatus Status { get; }
        public string Heading { get; }
        public string Details { get; }
    }
}
