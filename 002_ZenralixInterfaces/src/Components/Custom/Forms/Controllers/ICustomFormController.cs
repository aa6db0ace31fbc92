using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Forms.Controllers
{
    /// <summary>
    /// Controller of the forms of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomFormController : ICustomResourceController<CustomForm>
    {
    }
}
