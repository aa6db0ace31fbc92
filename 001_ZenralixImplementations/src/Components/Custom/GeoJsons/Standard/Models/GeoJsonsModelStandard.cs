using GeoJson.Net.Feature;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models;

/// <summary>
/// GeoJSONs and their elements kept in the geo objects table. A GeoJSON made on the device gets a
/// negative id from the dao; once the server gives it a real id, that id can still be looked up.
/// </summary>
public class GeoJsonsModelStandard : IGeoJsonsModel
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJsonsModelStandard>();
    private const string EmptyGeoJson = "[]";

    private readonly IGeoObjectsDao _dao;

    public GeoJsonsModelStandard(IGeoObjectsDao dao)
    {
        _dao = dao;
    }

    public int CreateNewGeoJson()
    {
        int offlineId = _dao.GetNextId();
        _dao.Insert(new GeoObjectDto
        {
            Id = offlineId,
            OfflineId = offlineId,
            Type = GeoObjectType.GeoJson,
            GeoJson = EmptyGeoJson
        });

        return offlineId;
    }

    public void AddLocalGeoJson(int offlineId, IList<FeatureCollection> featureCollections)
    {
        IGeoObjectDto dto = Find(offlineId) ?? new GeoObjectDto
        {
            Id = offlineId,
            OfflineId = offlineId,
            Type = GeoObjectType.GeoJson
        };
        dto.GeoJson = JsonConvert.SerializeObject(featureCollections);

        _dao.InsertOrUpdate(dto);
    }

    public void SaveRetrievedGeoJson(int id, IList<FeatureCollection> featureCollections)
    {
        IGeoObjectDto dto = _dao.Get(id) ?? new GeoObjectDto
        {
            Id = id,
            Type = GeoObjectType.GeoJson
        };
        dto.GeoJson = JsonConvert.SerializeObject(featureCollections);

        _dao.InsertOrUpdate(dto);
    }

    public void SyncLocalGeoJson(int oldGeoJsonId, int newGeoJsonId, IList<FeatureCollection> featureCollections)
    {
        IGeoObjectDto local = _dao.Get(oldGeoJsonId);
        var dto = new GeoObjectDto
        {
            Id = newGeoJsonId,
            OfflineId = oldGeoJsonId,
            Type = GeoObjectType.GeoJson,
            GeoJson = JsonConvert.SerializeObject(featureCollections),
            FieldId = local?.FieldId ?? 0,
            ParentCoId = local?.ParentCoId ?? 0,
            ParentCiId = local?.ParentCiId ?? 0
        };

        _dao.Remove(oldGeoJsonId);
        _dao.InsertOrUpdate(dto);
    }

    public void SaveGeoElement(GeoObjectElement geoObjectElement)
    {
        _dao.InsertOrUpdate(new GeoObjectDto
        {
            Id = geoObjectElement.Id,
            Type = GeoObjectTypeConverter.FromModel(geoObjectElement.Type),
            CoordinatesJson = geoObjectElement.CoordinatesJson,
            CoId = geoObjectElement.CoId,
            CiId = geoObjectElement.CiId,
            ParentCoId = geoObjectElement.ParentCoId,
            ParentCiId = geoObjectElement.ParentCiId
        });
    }

    /// <summary>
    /// Removes the objects made on the device that the server has not given an id yet.
    /// </summary>
    public void ClearLocal()
    {
        foreach (IGeoObjectDto dto in _dao.GetList().Where(x => x.Id < 0))
        {
            _dao.Remove(dto.Id);
        }
    }

    public GeoObjectInfo? GetInfo(int geoJsonId)
    {
        IGeoObjectDto dto = Find(geoJsonId);
        if (dto == null)
        {
            return null;
        }

        return new GeoObjectInfo
        {
            Id = dto.Id,
            FieldId = dto.FieldId,
            ParentCoId = dto.ParentCoId,
            ParentCiId = dto.ParentCiId
        };
    }

    public GeoObjectElement? GetElement(int id)
    {
        IGeoObjectDto dto = _dao.Get(id);
        if (dto == null)
        {
            return null;
        }

        return new GeoObjectElement
        {
            Id = dto.Id,
            Type = GeoObjectTypeConverter.ToModel(dto.Type),
            CoordinatesJson = dto.CoordinatesJson,
            CoId = dto.CoId,
            CiId = dto.CiId,
            ParentCoId = dto.ParentCoId,
            ParentCiId = dto.ParentCiId
        };
    }

    /// <summary>
    /// Null when nothing is stored for the id or the stored text can't be read.
    /// </summary>
    public IList<FeatureCollection> GetGeoJson(int geoJsonId)
    {
        string geoJson = Find(geoJsonId)?.GeoJson;
        if (geoJson == null)
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<List<FeatureCollection>>(geoJson);
        }
        catch (Exception e)
        {
            Logger.Error($"GetGeoJson {geoJsonId}: {e.Message} {e.StackTrace}", e);
            return null;
        }
    }

    /// <summary>
    /// A negative id that is no longer a row's id is looked up as the offline id of a synced row.
    /// </summary>
    private IGeoObjectDto Find(int id)
    {
        return _dao.Get(id) ?? (id < 0 ? _dao.GetOffline(id) : null);
    }
}
