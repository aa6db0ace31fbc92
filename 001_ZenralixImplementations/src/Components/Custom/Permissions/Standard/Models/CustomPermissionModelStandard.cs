using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Models;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Permissions.Standard.Models
{
    /// <summary>
    /// Model of the permissions of each custom object.
    /// </summary>
    public class CustomPermissionModelStandard : CustomResourceModelStandard<CustomPermission>, ICustomPermissionModel
    {
        /// <summary>
        /// Returned through ResourceName, which the base model reads to name this resource.
        /// </summary>
        private const string DefaultResourceName = "Permissions";

        public CustomPermissionModelStandard(ICustomPermissionDao dao, IMetaInfoModel coInfoModel,
            IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel, serverTimeProvider)
        {
        }

        protected override string ResourceName => DefaultResourceName;

        /// <summary>
        /// A missing hash list is read as an empty hash, never null.
        /// </summary>
        protected override string GetResourceHash(CustomObject.ListHash hashes)
        {
            return hashes?.Permissions ?? string.Empty;
        }
    }
}
