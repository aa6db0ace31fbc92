using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;

namespace Zenralix.Implementations.Components.Custom.Presavers.Standard.Resources;

/// <summary>
/// The record editor's drafts, kept only on the device: every call goes to the storage as it is.
/// </summary>
public class PresaveInstanceResourceStandard : IPresaveInstanceResource
{
    private readonly IPresaveInstanceDao _dao;

    /// <summary>
    /// A null dao is not rejected here. It fails on the first call.
    /// </summary>
    public PresaveInstanceResourceStandard(IPresaveInstanceDao dao)
    {
        _dao = dao;
    }

    public void Insert(PresaveInstance instance) => _dao.Insert(instance);

    public IList<PresaveInstance> Get(int coId, int ciId) => _dao.Get(coId, ciId);

    public IList<PresaveInstance> Get(PresaveStatuses status) => _dao.Get(status);

    public IList<int> GetNewInstances(int coId, int parentCoId, int parentCiId, int parentFieldId) =>
        _dao.GetNewInstances(coId, parentCoId, parentCiId, parentFieldId);

    public void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId) =>
        _dao.Delete(coId, ciId, parentCoId, parentCiId, parentFieldId);

    public void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, PresaveStatuses status) =>
        _dao.Delete(coId, ciId, parentCoId, parentCiId, parentFieldId, status);

    /// <summary>
    /// Keys on the record alone, with no parent link or status.
    /// </summary>
    public void DeleteAll(int coId, int ciId) => _dao.DeleteAll(coId, ciId);
}
