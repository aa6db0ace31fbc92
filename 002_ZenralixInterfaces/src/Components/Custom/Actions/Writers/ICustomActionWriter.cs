using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Actions.Writers
{
    /// <summary>
    /// Writes actions received from the server into the model.
    /// </summary>
    public interface ICustomActionWriter : ICustomResourceWriter<CustomAction>
    {
    }
}
