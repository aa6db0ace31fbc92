using System;
using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Dao;

/// <summary>
/// One row per user: the settings as the JSON the server sent.
/// </summary>
public class RemoteSettingsDaoSqLiteNet : IRemoteSettingsDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<RemoteSettingsDaoSqLiteNet>();

    private readonly IDbManager _dbManager;
    private readonly object _locker = new();

    public RemoteSettingsDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void ClearTable()
    {
        lock (_locker)
        {
            _dbManager.ClearTable<RemoteSettingsDto>();
        }
    }

    public void Insert(int userId, RemoteSettings remoteSettings)
    {
        lock (_locker)
        {
            // Remove and insert run under one lock. This keeps one row per user, and Get never
            // finds the row missing in between.
            _dbManager.Remove<RemoteSettingsDto>(userId);
            _dbManager.Insert(new RemoteSettingsDto
            {
                UserId = userId,
                Json = JsonConvert.SerializeObject(remoteSettings, Formatting.None),
            });
        }
    }

    /// <summary>
    /// Null when nothing is stored for the user or the stored text cannot be read.
    /// </summary>
    public RemoteSettings Get(int userId)
    {
        lock (_locker)
        {
            try
            {
                var dto = _dbManager.Get<RemoteSettingsDto>(userId);
                // Read back as the concrete RemoteSettingsStandard type.
                return dto == null ? null : JsonConvert.DeserializeObject<RemoteSettingsStandard>(dto.Json);
            }
            catch (Exception e)
            {
                // Unreadable JSON is logged and reads as null, the same as no row.
                Logger.Error($"Get remote settings of user {userId} throw {e.Message} {e.StackTrace}", e);
                return null;
            }
        }
    }
}

[Table("RemoteSettingsTable")]
public class RemoteSettingsDto
{
    [PrimaryKey]
    public int UserId { get; set; }

    public string Json { get; set; }
}
