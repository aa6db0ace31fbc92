using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Dao
{
    /// <summary>
    /// Storage of the views, scoped by custom object.
    /// </summary>
    public interface ICustomViewDao : ICustomResourceDao<CustomView>
    {
    }
}
