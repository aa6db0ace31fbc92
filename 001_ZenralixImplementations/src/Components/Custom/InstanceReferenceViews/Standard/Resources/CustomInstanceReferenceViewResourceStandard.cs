/*
 * Thin layer that passes reference-view operations straight to the DAO.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Resources;

namespace Zenralix.Implementations.Components.Custom.InstanceReferenceViews.Standard.Resources;

public class CustomInstanceReferenceViewResourceStandard : ICustomInstanceReferenceViewResource
{
    private readonly ICustomInstanceReferenceViewDao _dao;

    public CustomInstanceReferenceViewResourceStandard(ICustomInstanceReferenceViewDao dao)
    {
        _dao = dao;
    }

    /// <summary>
    /// An identical existing link is replaced, not duplicated.
    /// </summary>
    public void Add(int parentCoId, int refCoId, int syncViewId)
    {
        _dao.Add(parentCoId, refCoId, syncViewId);
    }

    /// <summary>
    /// coId is matched against the referenced coId, and distinct sync view ids come back.
    /// </summary>
    public IList<int> GetList(int coId)
    {
        return _dao.GetList(coId);
    }

    public void RemoveAllForParent(int coId)
    {
        _dao.RemoveAllForParent(coId);
    }
}
