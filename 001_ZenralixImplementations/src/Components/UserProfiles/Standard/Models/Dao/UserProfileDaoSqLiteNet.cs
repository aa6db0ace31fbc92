using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;
using Zenralix.Interfaces.Components.UserProfiles.Models.Dao;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Models.Dao;

/// <summary>
/// Profiles of the users who signed in on this device, one row per user id. The table is not
/// user-dependent: it is read before anyone is signed in.
/// </summary>
public class UserProfileDaoSqLiteNet : IUserProfileDao
{
    private const string SqlRequestForLastUser =
        "SELECT * FROM UserProfilesTable ORDER BY LastLoginTime DESC LIMIT 1";

    /// <summary>
    /// Logins are matched without regard to case, as the server does.
    /// </summary>
    private const string SqlRequestForUserByLogin =
        "SELECT * FROM UserProfilesTable WHERE Login = ? COLLATE NOCASE";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<UserProfileDaoSqLiteNet>();

    private readonly IDbManager _dbManager;
    private readonly object _locker = new();

    public UserProfileDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void ClearTable()
    {
        lock (_locker)
        {
            _dbManager.ClearTable<UserProfileDto>();
        }
    }

    /// <summary>
    /// Replaces the user's row and marks it as the latest sign-in.
    /// </summary>
    public void Add(UserProfileData data)
    {
        lock (_locker)
        {
            _dbManager.Remove<UserProfileDto>(data.Id);
            _dbManager.Insert(new UserProfileDto(data));
        }
    }

    public void Delete(int id)
    {
        lock (_locker)
        {
            _dbManager.Remove<UserProfileDto>(id);
        }
    }

    /// <summary>
    /// Null when nobody has signed in on this device.
    /// </summary>
    public UserProfileData GetLastUser()
    {
        lock (_locker)
        {
            return GetFirst(SqlRequestForLastUser);
        }
    }

    /// <summary>
    /// Null when the login has never signed in on this device.
    /// </summary>
    public UserProfileData GetUser(string userLogin)
    {
        lock (_locker)
        {
            return GetFirst(SqlRequestForUserByLogin, userLogin);
        }
    }

    private UserProfileData GetFirst(string query, params object[] args)
    {
        try
        {
            var dto = _dbManager.Query<UserProfileDto>(query, args).FirstOrDefault();
            return dto == null ? null : new UserProfileDataStandard(dto);
        }
        catch (Exception e)
        {
            Logger.Error($"Reading a stored profile throw {e.Message} {e.StackTrace}", e);
            return null;
        }
    }
}

[Table("UserProfilesTable")]
public class UserProfileDto
{
    [PrimaryKey]
    public int Id { get; set; }

    public string Login { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Email { get; set; }
    public string Session { get; set; }

    /// <summary>
    /// Ticks of the local time, which UserProfileDataStandard reads back as local time.
    /// </summary>
    public long ServerTime { get; set; }

    public string WorkGroup { get; set; }
    public string UserRole { get; set; }
    public string AllowedFunctions { get; set; }
    public string Regions { get; set; }
    public string Zones { get; set; }
    public string OtpToken { get; set; }
    public bool TwoFactorActivated { get; set; }
    public string TwoFactorSecret { get; set; }
    public bool TwoFactorOn { get; set; }

    /// <summary>
    /// UTC ticks of the save; the latest one is the last user.
    /// </summary>
    public long LastLoginTime { get; set; }

    public UserProfileDto()
    {
    }

    /// <summary>
    /// Lists are kept as JSON text; a null list is written as "null", which reads back as null.
    /// </summary>
    public UserProfileDto(UserProfileData data)
    {
        Id = data.Id;
        Login = data.Login;
        Password = data.Password;
        Name = data.Name;
        Surname = data.Surname;
        Email = data.Email;
        Session = data.Session;
        ServerTime = data.ServerTime.ToLocalTime().Ticks;
        WorkGroup = JsonConvert.SerializeObject(data.WorkGroup, Formatting.None);
        UserRole = JsonConvert.SerializeObject(data.UserRole, Formatting.None);
        AllowedFunctions = JsonConvert.SerializeObject(data.AllowedFunctions, Formatting.None);
        Regions = JsonConvert.SerializeObject(data.Regions, Formatting.None);
        Zones = JsonConvert.SerializeObject(data.Zones, Formatting.None);
        OtpToken = data.OtpToken;
        TwoFactorActivated = data.TwoFactorActivated;
        TwoFactorSecret = data.TwoFactorSecret;
        TwoFactorOn = data.TwoFactorOn;
        LastLoginTime = DateTime.UtcNow.Ticks;
    }
}
