/*
 * Holds a sort on one field alias, with its direction and whether values compare as numbers.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions
{
    public class OrderCondition : ICondition
    {
        public string Alias { get; set; }

        public bool Asc { get; set; }

        public bool IsNumber { get; set; }
    }
}
