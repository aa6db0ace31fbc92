using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Views.Writers
{
    /// <summary>
    /// Writes views received from the server into the model.
    /// </summary>
    public interface ICustomViewWriter : ICustomResourceWriter<CustomView>
    {
    }
}
