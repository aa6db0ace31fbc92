/*
 * Groups child conditions under one conjunction node and reports whether any usable child remains.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions
{
    public class ConjunctionCondition : ICondition
    {
        /// <summary>
        /// Alias always reads null and ignores writes.
        /// </summary>
        public string Alias
        {
            get => null;
            set { }
        }

        public IList<ICondition> Conditions { get; set; }


        /// <summary>
        /// Empty when there are no children or every child is an empty nested group; for example, a
        /// list with only an empty disjunction is empty, and adding one operand makes it non-empty.
        /// </summary>
        public bool IsEmpty => Conditions == null || Conditions.Count == 0 || Conditions.All(x => !IsValid(x));


        private static bool IsValid(ICondition x)
        {
            switch (x)
            {
                case DisjunctionCondition dc:
                    return !dc.IsEmpty;
                case ConjunctionCondition cc:
                    return !cc.IsEmpty;
            }

            // Leaf conditions and null entries count as valid.
            return true;
        }
    }
}
