/*
 * Holds a filter on one field alias: an operand and its list of string values.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions
{
    public class OperandCondition : ICondition
    {
        public string Alias { get; set; }

        public string Operand { get; set; }

        public IList<string> Values { get; set; }
    }
}
