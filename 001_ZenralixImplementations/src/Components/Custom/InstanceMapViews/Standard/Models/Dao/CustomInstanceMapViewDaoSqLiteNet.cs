using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Dao;

/// <summary>
/// Map views in two tables: the layers of a view (one row per object and view) and the sorted
/// views (one row per object, view, conditions and map layers). Layers and groups are kept as
/// JSON text; a view stored again replaces its row.
/// </summary>
public class CustomInstanceMapViewDaoSqLiteNet : ICustomInstanceMapViewDao
{
    private const string SqlRequestMapView = "SELECT * FROM CustomInstanceMapViewsTable WHERE CoId = ? AND ViewId = ?";
    private const string SqlRequestSorted =
        "SELECT * FROM CustomInstanceMapViewSortedTable WHERE CoId = ? AND ViewId = ? AND Conditions = ? AND MapLayers = ?";

    private readonly IDbManager _dbManager;
    /// <summary>
    /// Serializes each remove-then-insert pair so two writers of one key cannot both insert and
    /// leave two rows. Reads and Remove called alone do not take it.
    /// </summary>
    private readonly object _locker = new();

    public CustomInstanceMapViewDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(CustomInstanceMapView mapView)
    {
        lock (_locker)
        {
            // Removing first keeps one row per object and view; PrKey is auto-increment, so a
            // plain insert would add a duplicate.
            Remove(mapView.CoId, mapView.ViewId);
            _dbManager.Insert(new CustomInstanceMapViewDto
            {
                CoId = mapView.CoId,
                ViewId = mapView.ViewId,
                MapLayers = JsonConvert.SerializeObject(mapView.MapLayers),
                LastSyncTime = mapView.LastSyncTime
            });
        }
    }

    public CustomInstanceMapView? Get(int coId, int viewId)
    {
        var dto = _dbManager.Query<CustomInstanceMapViewDto>(SqlRequestMapView, coId, viewId).FirstOrDefault();
        return dto == null ? null : new CustomInstanceMapViewStandard(dto);
    }

    public void Remove(int coId, int viewId)
    {
        // Deletes every matching row, not only the first, so duplicates are cleared too.
        foreach (var dto in _dbManager.Query<CustomInstanceMapViewDto>(SqlRequestMapView, coId, viewId))
        {
            _dbManager.Remove<CustomInstanceMapViewDto>(dto.PrKey);
        }
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<CustomInstanceMapViewDto>();
    }

    public void InsertSorted(CustomInstanceMapViewSorted mapView)
    {
        lock (_locker)
        {
            RemoveSorted(mapView.CoId, mapView.ViewId, mapView.Conditions, mapView.MapLayers);
            // Null conditions and map layers are stored as empty text because SQL "= ?" never
            // matches NULL; GetSorted and RemoveSorted map null the same way, so the key still
            // matches.
            _dbManager.Insert(new CustomInstanceMapViewSortedDto
            {
                CoId = mapView.CoId,
                ViewId = mapView.ViewId,
                Conditions = mapView.Conditions ?? string.Empty,
                MapLayers = mapView.MapLayers ?? string.Empty,
                Hash = mapView.Hash,
                Groups = JsonConvert.SerializeObject(mapView.Groups),
                LastSyncTime = mapView.LastSyncTime
            });
        }
    }

    public CustomInstanceMapViewSorted? GetSorted(int coId, int viewId, string conditions, string mapLayers)
    {
        // Same null-to-empty mapping as InsertSorted, or a view stored with null conditions could
        // never be found.
        var dto = _dbManager.Query<CustomInstanceMapViewSortedDto>(SqlRequestSorted, coId, viewId,
            conditions ?? string.Empty, mapLayers ?? string.Empty).FirstOrDefault();
        return dto == null ? null : new CustomInstanceMapViewSortedStandard(dto);
    }

    public void RemoveSorted(int coId, int viewId, string conditions, string mapLayers)
    {
        foreach (var dto in _dbManager.Query<CustomInstanceMapViewSortedDto>(SqlRequestSorted, coId, viewId,
                     conditions ?? string.Empty, mapLayers ?? string.Empty))
        {
            _dbManager.Remove<CustomInstanceMapViewSortedDto>(dto.PrKey);
        }
    }

    public void ClearSortedTable()
    {
        _dbManager.ClearTable<CustomInstanceMapViewSortedDto>();
    }
}

[Table("CustomInstanceMapViewsTable")]
public class CustomInstanceMapViewDto
{
    /// <summary>
    /// Row id only; the lookup key is CoId and ViewId, kept unique by Insert removing first, not by
    /// a database constraint.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int PrKey { get; set; }

    public int CoId { get; set; }

    public int ViewId { get; set; }

    /// <summary>
    /// The layers as JSON text.
    /// </summary>
    public string MapLayers { get; set; }

    public long LastSyncTime { get; set; }
}

[Table("CustomInstanceMapViewSortedTable")]
public class CustomInstanceMapViewSortedDto
{
    [PrimaryKey, AutoIncrement]
    public int PrKey { get; set; }

    public int CoId { get; set; }

    public int ViewId { get; set; }

    public string Conditions { get; set; }

    /// <summary>
    /// The map layers key the view was asked with (sysdef_maplayers), not the layers themselves.
    /// </summary>
    public string MapLayers { get; set; }

    public string Hash { get; set; }

    /// <summary>
    /// The groups with their layers as JSON text.
    /// </summary>
    public string Groups { get; set; }

    public long LastSyncTime { get; set; }
}
