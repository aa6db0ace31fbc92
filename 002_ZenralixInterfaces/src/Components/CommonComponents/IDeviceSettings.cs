/*
 * Stores the last version string and a long VersionChangedOn value.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IDeviceSettings
    {
        long VersionChangedOn {
            get;
            set;
        }
        string LastVersion { get; set; }
    }
}
