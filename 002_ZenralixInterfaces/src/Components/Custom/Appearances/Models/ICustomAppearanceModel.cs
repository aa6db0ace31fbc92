using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models
{
    /// <summary>
    /// Cached appearances of each custom object, with their hash.
    /// </summary>
    public interface ICustomAppearanceModel : ICustomResourceModel<CustomAppearance>
    {
    }
}
