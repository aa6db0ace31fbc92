using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Filters.Writers
{
    /// <summary>
    /// Writes filters received from the server into the model.
    /// </summary>
    public interface ICustomFilterWriter : ICustomResourceWriter<CustomFilter>
    {
    }
}
