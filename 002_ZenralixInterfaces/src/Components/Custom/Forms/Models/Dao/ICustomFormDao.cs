using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Dao
{
    /// <summary>
    /// Storage of the forms, scoped by custom object.
    /// </summary>
    public interface ICustomFormDao : ICustomResourceDao<CustomForm>
    {
    }
}
