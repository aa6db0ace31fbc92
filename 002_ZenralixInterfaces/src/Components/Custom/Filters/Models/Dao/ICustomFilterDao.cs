using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Filters.Models.Dao
{
    /// <summary>
    /// Storage of the filters, scoped by custom object.
    /// </summary>
    public interface ICustomFilterDao : ICustomResourceDao<CustomFilter>
    {
    }
}
