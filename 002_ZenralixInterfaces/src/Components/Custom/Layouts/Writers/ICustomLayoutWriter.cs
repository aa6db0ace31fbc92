using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Writers
{
    /// <summary>
    /// Writes layouts received from the server into the model.
    /// </summary>
    public interface ICustomLayoutWriter : ICustomResourceWriter<CustomLayout>
    {
    }
}
