using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Actions.Models;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Actions.Standard.Models;

/// <summary>
/// Model of the actions of each custom object.
/// </summary>
public class CustomActionModelStandard : CustomResourceModelStandard<CustomAction>, ICustomActionModel
{
    private const string DefaultResourceName = "Actions";

    public CustomActionModelStandard(ICustomActionDao dao, IMetaInfoModel coInfoModel,
        IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel, serverTimeProvider)
    {
    }

    protected override string ResourceName => DefaultResourceName;

    /// <summary>
    /// With no hash list, or no actions hash in it, the hash is an empty string.
    /// </summary>
    protected override string GetResourceHash(CustomObject.ListHash hashes) => hashes?.Actions ?? string.Empty;
}
