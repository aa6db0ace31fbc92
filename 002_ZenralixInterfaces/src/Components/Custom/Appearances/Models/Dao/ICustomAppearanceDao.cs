using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Dao
{
    /// <summary>
    /// Storage of the appearances, scoped by custom object.
    /// </summary>
    public interface ICustomAppearanceDao : ICustomResourceDao<CustomAppearance>
    {
    }
}
