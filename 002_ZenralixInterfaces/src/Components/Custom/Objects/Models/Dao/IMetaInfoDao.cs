/*
 * Stores a hash string for each pair of coId and resource type and reads it back.
 */
namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Dao
{
    public interface IMetaInfoDao
    {
        void Insert(int coId, string resourceType, string hash);
        string Get(int coId, string resourceType);
        void ClearTable();
    }
}
