/*
 * Reads and writes one update record per CoId through IDbManager, converting between the
 * CustomInstancesUpdateDto row and the CustomInstancesUpdateStandard bean.
 */
using System;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao
{
    public class CustomInstancesUpdateDaoSqLiteNet : ICustomInstancesUpdateDao
    {
        private readonly IDbManager _dbManager;

        public CustomInstancesUpdateDaoSqLiteNet(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        public void ClearTable() => _dbManager.ClearTable<CustomInstancesUpdateDto>();

        public CustomInstancesUpdate Get(int coId)
        {
            try
            {
                // The lookup uses coId as the key. A missing row and any thrown exception both
                // give null, so callers can't tell the two apart.
                CustomInstancesUpdateDto dto = _dbManager.Get<CustomInstancesUpdateDto>(coId);
                return dto != null ? new CustomInstancesUpdateStandard(dto) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Insert(CustomInstancesUpdate update)
        {
            // Any existing row for this CoId is removed first, because CoId is the primary key and
            // a second insert with it would collide.
            _dbManager.Remove<CustomInstancesUpdateDto>(update.CoId);
            _dbManager.Insert(new CustomInstancesUpdateDto(update));
        }
    }
}
