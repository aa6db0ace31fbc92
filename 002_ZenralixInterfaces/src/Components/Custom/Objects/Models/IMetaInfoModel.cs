/*
 * Saves and reads a hash per coId and resource name; GetHashes returns a CustomObject.ListHash for
 * one coId.
 */
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models
{
    public interface IMetaInfoModel
    {
        void SaveHash(int coId, string resourceName, string hash);
        string GetHash(int coId, string resourceName);
        
        CustomObject.ListHash GetHashes(int coId);
    }
}
