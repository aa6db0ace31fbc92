using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Views.Models
{
    /// <summary>
    /// Cached views of each custom object, with their hash.
    /// </summary>
    public interface ICustomViewModel : ICustomResourceModel<CustomView>
    {
    }
}
