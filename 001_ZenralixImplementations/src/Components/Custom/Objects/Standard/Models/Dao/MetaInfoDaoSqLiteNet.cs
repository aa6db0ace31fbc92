/*
 * Keeps a hash string for each pair of custom object id and resource type in
 * CustomResourceInfoTable, through IDbManager and MetaInfoDto. Insert looks the pair up with Get;
 * when a non-empty hash is already stored, it deletes the matching rows before adding the new one.
 * Get and Insert catch and log exceptions, and Get then returns null, just as it does for a
 * missing pair. ClearTable lets exceptions through.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao
{
    public class MetaInfoDaoSqLiteNet : IMetaInfoDao
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MetaInfoDaoSqLiteNet>();

        private const string SqlRequestForHashByCoIdResourceType =
            "SELECT * FROM CustomResourceInfoTable WHERE CoId IS ? AND Type IS ?";

        private const string SqlRequestForDeleteByCoIdResourceType =
            "DELETE FROM CustomResourceInfoTable WHERE CoId IS ? AND Type IS ?";

        private readonly IDbManager _dbManager;

        public MetaInfoDaoSqLiteNet(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        public void Insert(int coId, string resourceType, string hash)
        {
            try
            {
                // Get returns null when there is no row, so a first save skips the delete and only
                // inserts.
                if (!string.IsNullOrEmpty(Get(coId, resourceType)))
                {
                    Remove(coId, resourceType);
                }

                MetaInfoDto metaInfo = new MetaInfoDto(coId, resourceType, hash);
                _dbManager.Insert(metaInfo);
            }
            catch (Exception ex)
            {
                Logger.Error($"Insert throws {ex.Message} {ex.StackTrace} => for coId={coId}, " +
                          $"type={resourceType}, hash={hash}", ex);
            }
        }

        public string Get(int coId, string resourceType)
        {
            try
            {
                IList<MetaInfoDto> metaInfoTable =
                    _dbManager.Query<MetaInfoDto>(SqlRequestForHashByCoIdResourceType, coId, resourceType);
                if (metaInfoTable.Count == 0)
                {
                    return null;
                }

                // If several rows match, only the first one's hash is returned.
                return metaInfoTable[0].Hash;
            }
            catch (Exception ex)
            {
                Logger.Error($"Get throws {ex.Message} {ex.StackTrace} => for coId={coId}, type={resourceType}", ex);
                return null;
            }
        }

        public void ClearTable()
        {
            _dbManager.ClearTable<MetaInfoDto>();
        }

        private void Remove(int coId, string resourceType)
        {
            // Deletes every row for the coId and type pair, not only the first; it is called only
            // from Insert, inside that method's try block.
            _dbManager.Query<MetaInfoDto>(SqlRequestForDeleteByCoIdResourceType, coId, resourceType);
        }
    }
}
