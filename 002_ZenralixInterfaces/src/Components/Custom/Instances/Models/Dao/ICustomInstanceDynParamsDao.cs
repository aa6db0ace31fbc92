/*
 * Creates or updates dynamic-parameter tables for one coId from the given field list, passing a
 * hash string along with them.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Dao
{
    public interface ICustomInstanceDynParamsDao
    {
        void CreateOrUpdateDynParamsTables(int coId, System.Collections.Generic.IList<ICustomField> fields, string hash);
    }
}
