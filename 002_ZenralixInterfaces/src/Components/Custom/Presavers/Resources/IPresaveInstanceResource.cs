/*
 * Resource layer over presave records, offering the same operations as IPresaveInstanceDao except
 * ClearTables.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Presavers.Resources
{
    public interface IPresaveInstanceResource
    {
        void Insert(PresaveInstance instance);
        IList<PresaveInstance> Get(int coId, int ciId);
        IList<PresaveInstance> Get(PresaveStatuses status);

        IList<int> GetNewInstances(int coId, int parentCoId, int parentCiId, int parentFieldId);

        void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId);
        /// <summary>
        /// This Delete adds a PresaveStatuses argument to the same five keys as the overload above.
        /// </summary>
        void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, PresaveStatuses status);
        
        /// <summary>
        /// Метод для полного удаления осиротевших записей при открытии карточки на редактирование
        /// </summary>
        void DeleteAll(int coId, int ciId);
    }
}
