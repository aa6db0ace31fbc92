/*
 * Storage contract for user profile records. It can add a record, delete one by numeric id, or
 * wipe the whole table. It can also fetch a profile either by login string or as the last user.
 */
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;

namespace Zenralix.Interfaces.Components.UserProfiles.Models.Dao
{
    public interface IUserProfileDao
    {
        void ClearTable();

        void Add(UserProfileData data);

        void Delete(int id);

        UserProfileData GetLastUser();

        UserProfileData GetUser(string userLogin);
    }
}
