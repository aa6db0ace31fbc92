/*
 * Thin model that forwards storage to two DAOs. Privileges go into one table record by record, and
 * hashes go into the other as a whole list. Reads return whatever the DAOs produce.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Privileges.Models;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models;

public class CustomPrivilegeModelStandard : ICustomPrivilegeModel
{
    private readonly ICustomPrivilegeDao _dao;
    private readonly ICustomPrivilegeHashDao _hashesDao;

    public CustomPrivilegeModelStandard(ICustomPrivilegeDao dao, ICustomPrivilegeHashDao hashesDao)
    {
        _dao = dao;
        _hashesDao = hashesDao;
    }

    public void SetCustomPrivileges(IList<CustomPrivilege> privileges)
    {
        // Each Insert replaces any row with the same CoId, so if the list holds duplicates only
        // the last one stays stored.
        foreach (var privilege in privileges)
        {
            _dao.Insert(privilege);
        }
    }

    public void SetCustomPrivilegeHashes(IList<PrivilegeHash> hashes)
    {
        _hashesDao.Insert(hashes);
    }

    public IList<CustomPrivilege> GetCustomPrivileges()
    {
        return _dao.GetList();
    }

    public CustomPrivilege? GetCustomPrivilegeBy(int coId)
    {
        return _dao.Get(coId);
    }

    public IList<PrivilegeHash> GetCustomPrivilegeHashes()
    {
        return _hashesDao.GetList();
    }
}
