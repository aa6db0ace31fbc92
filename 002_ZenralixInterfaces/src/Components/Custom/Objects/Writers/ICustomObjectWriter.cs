/*
 * Writes one CustomObject through SetCustomObject, the only member of this contract.
 */
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Objects.Writers
{
    public interface ICustomObjectWriter
    {
        void SetCustomObject(CustomObject customObject);
    }
}
