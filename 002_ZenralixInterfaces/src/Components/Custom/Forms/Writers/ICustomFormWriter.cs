using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Forms.Writers
{
    /// <summary>
    /// Writes forms received from the server into the model.
    /// </summary>
    public interface ICustomFormWriter : ICustomResourceWriter<CustomForm>
    {
    }
}
