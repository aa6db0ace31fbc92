using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Models;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.UIRules.Standard.Models;

/// <summary>
/// Model of the UI rules of each custom object.
/// </summary>
public class CustomUiRuleModelStandard : CustomResourceModelStandard<CustomUIRule>, ICustomUiRuleModel
{
    /// <summary>
    /// Returned through ResourceName, which the base model reads.
    /// </summary>
    private const string DefaultResourceName = "UiRules";

    public CustomUiRuleModelStandard(ICustomUiRuleDao dao, IMetaInfoModel coInfoModel,
        IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel, serverTimeProvider)
    {
    }

    protected override string ResourceName => DefaultResourceName;

    /// <summary>
    /// A missing hash list is read as an empty hash, never null.
    /// </summary>
    protected override string GetResourceHash(CustomObject.ListHash hashes) => hashes?.UiRules ?? string.Empty;
}
