using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Writers
{
    /// <summary>
    /// Writes appearances received from the server into the model.
    /// </summary>
    public interface ICustomAppearanceWriter : ICustomResourceWriter<CustomAppearance>
    {
    }
}
