/*
 * Writable user profile model. It adds the password, setting and clearing profile data, and
 * restoring the last logged user, optionally by login, with a bool result.
 */
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;

namespace Zenralix.Interfaces.Components.UserProfiles.Models;

public interface IUserProfileModel : IUserProfileModelReadOnly
{
    string? Password { get; }
    void SetUserProfileData(UserProfileData userProfileData);
    void ClearUserProfileData();
    bool RestoreLastLoggedUser();
    bool RestoreLastLoggedUser(string userLogin);
}
