/*
 * Holds CustomInstancesUpdate entries: Insert writes one, Get returns a single entry for a coId,
 * ClearTable empties the table.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Dao
{
    public interface ICustomInstancesUpdateDao
    {
        void ClearTable();
        
        CustomInstancesUpdate Get(int coId);
        void Insert(CustomInstancesUpdate update);
    }
}
