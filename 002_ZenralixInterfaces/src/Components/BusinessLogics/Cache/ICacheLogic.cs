/*
 * Returns the custom fields for a coId, and Reset empties the cache.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.Cache
{
    public interface ICacheLogic
    {
        IList<ICustomField> GetFieldsBy(int coId);

        void Reset();
    }
}
