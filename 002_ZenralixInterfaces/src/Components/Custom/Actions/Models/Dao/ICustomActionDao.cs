using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Dao
{
    /// <summary>
    /// Storage of the actions, scoped by custom object.
    /// </summary>
    public interface ICustomActionDao : ICustomResourceDao<CustomAction>
    {
    }
}
