/*
 * Exposes permission flags for create, update and delete, for photo creation, and for viewing,
 * creating, updating and deleting attachments. Init receives the JS environment and the coId the
 * flags apply to.
 */
using Zenralix.Interfaces.Components.JsEnvironments;

namespace Zenralix.Interfaces.Components.BusinessLogics.Permissions
{
    public interface IPermissionsLogic
    {
        public bool IsCreatePermitted { get; }

        public bool IsUpdatePermitted { get; }

        public bool IsViewAttachmentPermitted { get; }

        public bool IsCreateAttachmentPermitted { get; }

        public bool IsUpdateAttachmentPermitted { get; }

        public bool IsDeleteAttachmentPermitted { get; }

        public bool IsCreatePhotoPermitted { get; }

        public bool IsDeletePermitted { get; }

        void Init(IJsEnvironment js, int coId);
    }
}
