using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Dao
{
    /// <summary>
    /// Storage of the layouts, scoped by custom object.
    /// </summary>
    public interface ICustomLayoutDao : ICustomResourceDao<CustomLayout>
    {
    }
}
