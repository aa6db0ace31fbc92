using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;
using Zenralix.Interfaces.Components.UserProfiles.Models.Dao;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Models;

/// <summary>
/// The signed-in user's profile. It holds the password in memory for the whole session (change
/// password and a new sign-in after an expired session need it) and stores it only when the
/// SavePassword setting is on. The constructor touches neither the database nor the network,
/// because the container builds it before the database connection is set.
/// </summary>
public class UserProfileModelStandard : IUserProfileModel
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<UserProfileModelStandard>();

    private readonly IUserProfileDao _dao;
    private readonly ISettings _settings;

    /// <summary>
    /// Null while nobody is signed in.
    /// </summary>
    private UserProfileData _data;

    public UserProfileModelStandard(IUserProfileDao dao, ISettings settings)
    {
        _dao = dao;
        _settings = settings;
    }

    public int Id => _data?.Id ?? 0;
    public string Surname => _data?.Surname;
    public string Email => _data?.Email;
    public string UserName => _data?.Name;
    public string Session => _data?.Session ?? string.Empty;
    public string Login => _data?.Login;
    public DateTime ServerTime => _data?.ServerTime ?? default;
    public UserRole UserRole => _data?.UserRole;
    public HashSet<WorkGroup> WorkGroup => _data?.WorkGroup;
    public IList<AllowFunction> AllowedFunctions => _data?.AllowedFunctions;
    public IList<UserRegion> Regions => _data?.Regions;
    public IList<UserZone> Zones => _data?.Zones;
    public string OtpToken => _data?.OtpToken;
    public bool TwoFactorActivated => _data?.TwoFactorActivated ?? false;
    public string TwoFactorSecret => _data?.TwoFactorSecret;
    public bool TwoFactorOn => _data?.TwoFactorOn ?? false;
    public string Instance => _data?.Instance;
    public string Password => _data?.Password;

    /// <summary>
    /// Makes the profile current and stores it as the latest sign-in; the stored copy keeps the
    /// password only when SavePassword is on.
    /// </summary>
    public void SetUserProfileData(UserProfileData userProfileData)
    {
        _data = userProfileData;

        var password = userProfileData.Password;
        if (!_settings.SavePassword)
        {
            userProfileData.Password = null;
        }

        try
        {
            _dao.Add(userProfileData);
        }
        finally
        {
            userProfileData.Password = password;
        }
    }

    public void ClearUserProfileData()
    {
        _data = null;
    }

    public bool RestoreLastLoggedUser()
    {
        return Restore(_dao.GetLastUser());
    }

    public bool RestoreLastLoggedUser(string userLogin)
    {
        return Restore(_dao.GetUser(userLogin));
    }

    private bool Restore(UserProfileData data)
    {
        if (data == null)
        {
            return false;
        }

        Logger.Debug($"Restored the stored profile of user {data.Id}");
        _data = data;
        return true;
    }
}
