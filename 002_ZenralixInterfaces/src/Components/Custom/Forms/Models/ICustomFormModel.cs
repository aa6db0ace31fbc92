using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models
{
    /// <summary>
    /// Cached forms of each custom object, with their hash.
    /// </summary>
    public interface ICustomFormModel : ICustomResourceModel<CustomForm>
    {
    }
}
