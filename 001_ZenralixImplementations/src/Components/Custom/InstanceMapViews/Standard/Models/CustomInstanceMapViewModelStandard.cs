using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models;

/// <summary>
/// Hands map views straight to the DAO, which replaces any stored row with the same key instead of
/// adding a second one.
/// </summary>
public class CustomInstanceMapViewModelStandard : ICustomInstanceMapViewModel
{
    private readonly ICustomInstanceMapViewDao _dao;

    public CustomInstanceMapViewModelStandard(ICustomInstanceMapViewDao dao)
    {
        _dao = dao;
    }

    public CustomInstanceMapView? GetBy(int coId, int viewId)
    {
        return _dao.Get(coId, viewId);
    }

    public CustomInstanceMapViewSorted? GetSortedBy(int coId, int viewId, string conditions, string mapLayers)
    {
        return _dao.GetSorted(coId, viewId, conditions, mapLayers);
    }

    public void Set(CustomInstanceMapView mapView)
    {
        // Insert removes the stored row for this object and view first, so calling Set again
        // overwrites.
        _dao.Insert(mapView);
    }

    /// <summary>
    /// Stores the view under the given key, whatever key the view itself carries.
    /// </summary>
    public void Set(int coId, int viewId, string conditions, string mapLayers, CustomInstanceMapViewSorted mapView)
    {
        // A new bean is built because the DAO takes the row key from the bean's own fields.
        _dao.InsertSorted(new CustomInstanceMapViewSortedStandard(coId, viewId, conditions, mapLayers,
            mapView.Hash, mapView.Groups, mapView.LastSyncTime));
    }
}
