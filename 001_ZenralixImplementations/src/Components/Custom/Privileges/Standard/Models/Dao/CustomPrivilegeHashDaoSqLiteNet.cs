/*
 * Stores privilege hashes in their own SQLite table through IDbManager. Insert takes a whole list
 * and, for each CoId, deletes the existing row before inserting its replacement. GetList wraps
 * every stored row in a PrivilegeHashStandard. It logs errors and returns the list it has built
 * instead of throwing.
 */
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;

public class CustomPrivilegeHashDaoSqLiteNet : ICustomPrivilegeHashDao
{
    private const string TableName = "CustomPrivilegeHashesTable";
    private const string SqlRequestForDeleteEntryByCoId = $"DELETE FROM {TableName} WHERE CoId IS ?";
    private readonly IDbManager _dbManager;

    public CustomPrivilegeHashDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(IList<PrivilegeHash> data)
    {
        // No transaction wraps the loop, so a failure part way leaves the earlier CoIds already
        // replaced.
        foreach (var value in data)
        {
            // The DELETE text names the hash table, so the row type passed to Query only shapes
            // the discarded result.
            _dbManager.Query<CustomPrivilegeDto>(SqlRequestForDeleteEntryByCoId, value.CoId);
            _dbManager.Insert(new CustomPrivilegeHashDto(value));
        }
    }

    public IList<PrivilegeHash> GetList()
    {
        var list = new List<PrivilegeHash>();
        try
        {
            var dtoList = _dbManager.GetList<CustomPrivilegeHashDto>();
            list.AddRange(
                dtoList.Select(dto => new PrivilegeHashStandard(dto))
            );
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
        _dbManager.ClearTable<CustomPrivilegeHashDto>();
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomPrivilegeHashDaoSqLiteNet>();
}
