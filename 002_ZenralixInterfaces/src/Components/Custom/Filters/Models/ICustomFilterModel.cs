using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Filters.Models
{
    /// <summary>
    /// Cached filters of each custom object, with their hash.
    /// </summary>
    public interface ICustomFilterModel : ICustomResourceModel<CustomFilter>
    {
    }
}
