using SQLite;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models.Dao;

/// <summary>
/// One row per geo object (a whole GeoJSON or one of its elements), keyed by its id. Objects made
/// on the device get negative ids; OfflineId keeps that id after the server assigns a real one.
/// </summary>
public class GeoObjectsDaoSQLiteNet : IGeoObjectsDao
{
    private const string SqlRequestForOffline = "SELECT * FROM GeoObjectsTable WHERE OfflineId = ?";

    private readonly IDbManager _dbManager;
    private readonly object _locker = new();

    public GeoObjectsDaoSQLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(IGeoObjectDto dto)
    {
        _dbManager.Insert(ToDto(dto));
    }

    public void InsertOrUpdate(IGeoObjectDto dto)
    {
        lock (_locker)
        {
            if (_dbManager.Get<GeoObjectDto>(dto.Id) == null)
            {
                _dbManager.Insert(ToDto(dto));
            }
            else
            {
                _dbManager.Update(ToDto(dto));
            }
        }
    }

    public IGeoObjectDto Get(int id)
    {
        return _dbManager.Get<GeoObjectDto>(id);
    }

    public IGeoObjectDto GetOffline(int offlineId)
    {
        return _dbManager.Query<GeoObjectDto>(SqlRequestForOffline, offlineId).FirstOrDefault();
    }

    /// <summary>
    /// The next offline id: one below the smallest id or offline id stored, and -1 at most, so an
    /// offline id is not given twice while its row, synced or not, is kept.
    /// </summary>
    public int GetNextId()
    {
        lock (_locker)
        {
            decimal minId = _dbManager.Min<GeoObjectDto>(nameof(GeoObjectDto.Id)) ?? 0;
            decimal minOfflineId = _dbManager.Min<GeoObjectDto>(nameof(GeoObjectDto.OfflineId)) ?? 0;

            return (int)Math.Min(0, Math.Min(minId, minOfflineId)) - 1;
        }
    }

    public IList<IGeoObjectDto> GetList()
    {
        return _dbManager.GetList<GeoObjectDto>().Cast<IGeoObjectDto>().ToList();
    }

    public void Remove(int id)
    {
        _dbManager.Remove<GeoObjectDto>(id);
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<GeoObjectDto>();
    }

    private static GeoObjectDto ToDto(IGeoObjectDto dto)
    {
        return dto as GeoObjectDto ?? new GeoObjectDto(dto);
    }
}

[Table("GeoObjectsTable")]
public class GeoObjectDto : IGeoObjectDto
{
    [PrimaryKey]
    public int Id { get; set; }

    public int OfflineId { get; set; }

    /// <summary>
    /// One of the GeoObjectType strings.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// The feature collections of a whole GeoJSON, as JSON text.
    /// </summary>
    public string GeoJson { get; set; }

    /// <summary>
    /// The coordinates of an element, as JSON text.
    /// </summary>
    public string CoordinatesJson { get; set; }

    public int CoId { get; set; }

    public int CiId { get; set; }

    public int FieldId { get; set; }

    public int ParentCoId { get; set; }

    public int ParentCiId { get; set; }

    public GeoObjectDto()
    {
    }

    public GeoObjectDto(IGeoObjectDto dto)
    {
        Id = dto.Id;
        OfflineId = dto.OfflineId;
        Type = dto.Type;
        GeoJson = dto.GeoJson;
        CoordinatesJson = dto.CoordinatesJson;
        CoId = dto.CoId;
        CiId = dto.CiId;
        FieldId = dto.FieldId;
        ParentCoId = dto.ParentCoId;
        ParentCiId = dto.ParentCiId;
    }
}
