using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models
{
    /// <summary>
    /// Cached layouts of each custom object, with their hash.
    /// </summary>
    public interface ICustomLayoutModel : ICustomResourceModel<CustomLayout>
    {
    }
}
