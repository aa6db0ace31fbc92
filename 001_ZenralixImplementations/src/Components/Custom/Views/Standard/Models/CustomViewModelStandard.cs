using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Models;

/// <summary>
/// Model for custom view resources in standard implementation.
/// </summary>
public class CustomViewModelStandard
    : CustomResourceModelStandard<CustomView>, ICustomViewModel
{
    private const string DefaultResourceName = "Views";

    /// <summary>
    /// Constructs a view model.
    /// </summary>
    public CustomViewModelStandard(ICustomViewDao dao, IMetaInfoModel coInfoModel, IServerTimeProviderReadOnly serverTimeProvider)
        : base(dao, coInfoModel, serverTimeProvider)
    {
    }

    /// <summary>
    /// Name of the resource file.
    /// </summary>
    protected override string ResourceName => DefaultResourceName;

    /// <summary>
    /// Extracts view hash key from custom object hashes.
    /// </summary>
    protected override string GetResourceHash(CustomObject.ListHash hashes)
    {
        // With no hashes or no view hash, the empty string is used as the resource hash.
        return hashes?.Views ?? string.Empty;
    }
}
