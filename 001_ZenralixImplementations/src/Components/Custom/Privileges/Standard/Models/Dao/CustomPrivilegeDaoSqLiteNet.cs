/*
 * Stores custom privileges in a SQLite table through IDbManager, one row per CoId. Insert deletes
 * the old row before adding the new one and holds the privilege in a buffer meanwhile. That buffer
 * lets Get still answer for that CoId if the database read fails or finds nothing during the
 * write. Read errors are logged and become null or an empty list instead of being thrown.
 */
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;

public class CustomPrivilegeDaoSqLiteNet : ICustomPrivilegeDao
{
    private const string TableName = "CustomPrivilegesTable";
    /// <summary>
    /// In SQLite, IS compares like = but also matches NULL; the ? is bound to the coId argument.
    /// </summary>
    private const string SqlRequestForEntryByCoId = $"SELECT * FROM {TableName} WHERE CoId IS ?";
    private const string SqlRequestForDeleteEntryByCoId = $"DELETE FROM {TableName} WHERE CoId IS ?";

    private readonly IDbManager _dbManager;
    private CustomPrivilege? _insertBuf;

    public CustomPrivilegeDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(CustomPrivilege data)
    {
        _insertBuf = data;
        // The DELETE runs through Query and its empty result is discarded; it turns the following
        // insert into a replacement.
        _dbManager.Query<CustomPrivilegeDto>(SqlRequestForDeleteEntryByCoId, data.CoId);
        _dbManager.Insert(new CustomPrivilegeDto(data));
        // Reached only when both database calls return, so an exception leaves the buffer holding
        // this privilege.
        _insertBuf = null;
    }

    public CustomPrivilege? Get(int coId)
    {
        try
        {
            var rows = _dbManager.Query<CustomPrivilegeDto>(SqlRequestForEntryByCoId, coId);
            if (rows.Count > 0)
            {
                return new CustomPrivilegeStandard(rows.First());
            }
        }
        catch (Exception exception)
        {
            Logger.Error($"Error during get privilege for coId '{coId}': " +
                         $"{exception.Message} {exception.StackTrace}", exception);
        }

        if (_insertBuf?.CoId == coId)
        {
            return _insertBuf;
        }

        return null;
    }

    public IList<CustomPrivilege> GetList()
    {
        var list = new List<CustomPrivilege>();
        try
        {
            foreach (var dto in _dbManager.GetList<CustomPrivilegeDto>())
            {
                list.Add(new CustomPrivilegeStandard(dto));
            }
        }
        catch (Exception exception)
        {
            Logger.Error($"Error during get list: " +
                         $"{exception.Message} {exception.StackTrace}", exception);
        }

        return list;
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<CustomPrivilegeDto>();
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomPrivilegeDaoSqLiteNet>();
}
