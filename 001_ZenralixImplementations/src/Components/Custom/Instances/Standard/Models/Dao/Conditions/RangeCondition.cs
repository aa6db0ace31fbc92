/*
 * Holds a list of integer ids tied to one field alias.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions
{
    public class RangeCondition : ICondition
    {
        public string Alias { get; set; }

        public IList<int> Ids { get; set; }
    }
}
