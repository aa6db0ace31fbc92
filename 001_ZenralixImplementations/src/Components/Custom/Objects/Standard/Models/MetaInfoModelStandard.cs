/*
 * Serves hashes for custom objects. Per-resource hashes come from the IMetaInfoDao, while an
 * object's whole hash list is read from the custom object model.
 */
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models
{
    public class MetaInfoModelStandard : IMetaInfoModel
    {
        private readonly ICustomObjectModelReadOnly _coModel;
        private readonly IMetaInfoDao _dao;

        public MetaInfoModelStandard(ICustomObjectModel coModel, IMetaInfoDao dao)
        {
            _coModel = coModel;
            _dao = dao;
        }

        public void SaveHash(int coId, string resourceName, string hash)
        {
            // Ids of zero or below, or an empty or null name or hash, are dropped with no write
            // and no error.
            if (coId > 0 && !string.IsNullOrEmpty(resourceName) && !string.IsNullOrEmpty(hash))
            {
                _dao.Insert(coId, resourceName, hash);
            }
        }

        public string GetHash(int coId, string resourceName)
        {
            // A missing pair, or a failed lookup, comes back as an empty string rather than null.
            return _dao.Get(coId, resourceName) ?? string.Empty;
        }

        public CustomObject.ListHash GetHashes(int coId)
        {
            // Null when no custom object with that id is found.
            return _coModel.GetCustomBy(coId)?.Hashes;
        }
    }
}
