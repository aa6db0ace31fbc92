/*
 * Settings about the device identifier and the last login: the first-login and first-sync flags,
 * and the last user's id, name and time.
 */
namespace Zenralix.Interfaces.Components.UserProfiles.Models
{
    public interface IUserProfileSettings
    {
        string DefaultDeviceIdentifier { get; set; } 
        bool IsFirstLogin { get; set; }
        bool IsFirstSync { get; set; }
        int LastLoggedUserId { get; set; }
        string? LastLoggedUserName { get; set; }
        long LastLoggedTime { get; set; }
        bool DefaultDeviceIdentifierSetting { get; set; }
    }
}
