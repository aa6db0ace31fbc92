using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.Users.Standard.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Users.Models.Beans;
using Zenralix.Interfaces.Components.Users.Models.Dao;

namespace Zenralix.Implementations.Components.Users.Standard.Models.Dao;

/// <summary>
/// The server's user list. It is kept for the whole host, like the users hash it goes with.
/// </summary>
public class UserDaoSqLiteNet : IUserDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<UserDaoSqLiteNet>();

    private readonly IDbManager _dbManager;

    public UserDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(IUser data)
    {
        _dbManager.Insert(new UserDto(data));
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public IUser Get(int id)
    {
        var dto = _dbManager.Get<UserDto>(id);
        // An unknown id gives null rather than an exception.
        return dto == null ? null : new UserStandard(dto);
    }

    public IList<IUser> GetList()
    {
        try
        {
            // Any failure in reading or converting, including bad JSON in a row, is logged and
            // gives an empty list. Callers cannot tell it from an empty table.
            return _dbManager.GetList<UserDto>().Select(dto => (IUser)new UserStandard(dto)).ToList();
        }
        catch (Exception e)
        {
            Logger.Error($"GetList throw {e.Message} {e.StackTrace}", e);
            return new List<IUser>();
        }
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<UserDto>();
    }
}

[Table("UsersTable")]
public class UserDto
{
    /// <summary>
    /// The table holds one row per user id.
    /// </summary>
    [PrimaryKey]
    public int Id { get; set; }

    public string Name { get; set; }
    public string Surname { get; set; }
    public string Email { get; set; }

    /// <summary>
    /// JSON text of the work groups and of the role.
    /// </summary>
    public string WorkGroups { get; set; }
    public string Role { get; set; }

    /// <summary>
    /// SQLite-net needs a parameterless constructor to build rows it reads.
    /// </summary>
    public UserDto()
    {
    }

    public UserDto(IUser data)
    {
        Id = data.Id;
        Name = data.Name;
        Surname = data.Surname;
        Email = data.Email;
        // Null work groups or a null role are stored as the text "null", which UserStandard reads
        // back as null.
        WorkGroups = JsonConvert.SerializeObject(data.WorkGroups, Formatting.None);
        Role = JsonConvert.SerializeObject(data.Role, Formatting.None);
    }
}
