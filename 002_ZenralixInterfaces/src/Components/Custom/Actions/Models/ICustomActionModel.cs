using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models
{
    /// <summary>
    /// Cached actions of each custom object, with their hash.
    /// </summary>
    public interface ICustomActionModel : ICustomResourceModel<CustomAction>
    {
    }
}
