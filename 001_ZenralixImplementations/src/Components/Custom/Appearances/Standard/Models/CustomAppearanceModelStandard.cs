using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Appearances.Models;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Appearances.Standard.Models;

/// <summary>
/// Model of the appearances of each custom object.
/// </summary>
public class CustomAppearanceModelStandard : CustomResourceModelStandard<CustomAppearance>, ICustomAppearanceModel
{
    private const string DefaultResourceName = "Appearances";

    public CustomAppearanceModelStandard(ICustomAppearanceDao dao, IMetaInfoModel coInfoModel,
        IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel, serverTimeProvider)
    {
    }

    protected override string ResourceName => DefaultResourceName;

    /// <summary>
    /// A missing hash list gives the empty string rather than null, so the base model always
    /// receives a non-null appearances hash.
    /// </summary>
    protected override string GetResourceHash(CustomObject.ListHash hashes) => hashes?.Appearances ?? string.Empty;
}
