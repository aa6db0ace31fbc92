using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Dao;

/// <summary>
/// Translations are rows of (CoId, Name, Value as JSON {language: text}); each object's hash is
/// one row of its own table.
/// </summary>
public class CustomTranslationDaoSqLiteNet : ICustomTranslationDao
{
    private const string TableName = "CustomTranslationsTable";
    private const string HashTableName = "CustomTranslationHashesTable";

    private const string SqlRequestForEntryByCoIdName = $"SELECT * FROM {TableName} WHERE CoId IS ? AND Name IS ?";
    private const string SqlRequestForDeleteEntriesByCoId = $"DELETE FROM {TableName} WHERE CoId IS ?";
    private const string SqlRequestForHashByCoId = $"SELECT * FROM {HashTableName} WHERE CoId IS ?";
    private const string SqlRequestForDeleteHashByCoId = $"DELETE FROM {HashTableName} WHERE CoId IS ?";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomTranslationDaoSqLiteNet>();

    private readonly IDbManager _dbManager;

    public CustomTranslationDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    /// <summary>
    /// The coId argument wins over data.CoId, which translations parsed from the server lack.
    /// </summary>
    public void Insert(int coId, CustomTranslation data)
    {
        _dbManager.Insert(new CustomTranslationDto(coId, data));
    }

    public void Insert(int coId, string hash)
    {
        _dbManager.Query<CustomTranslationHashDto>(SqlRequestForDeleteHashByCoId, coId);
        _dbManager.Insert(new CustomTranslationHashDto { CoId = coId, Hash = hash });
    }

    /// <summary>
    /// Null when no translation has this name or the read fails.
    /// </summary>
    public CustomTranslation Get(int coId, string name)
    {
        try
        {
            var rows = _dbManager.Query<CustomTranslationDto>(SqlRequestForEntryByCoIdName, coId, name);
            return rows.Count == 0 ? null : new CustomTranslationStandard(rows[0]);
        }
        catch (Exception ex)
        {
            Logger.Error($"Get translation {name} of coId {coId} throws {ex.Message} {ex.StackTrace}", ex);
            return null;
        }
    }

    /// <summary>
    /// The stored hash of the object's translations; null when none is stored.
    /// </summary>
    public string Get(int coId)
    {
        try
        {
            return _dbManager.Query<CustomTranslationHashDto>(SqlRequestForHashByCoId, coId).FirstOrDefault()?.Hash;
        }
        catch (Exception ex)
        {
            Logger.Error($"Get translations hash of coId {coId} throws {ex.Message} {ex.StackTrace}", ex);
            return null;
        }
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<CustomTranslationDto>();
        _dbManager.ClearTable<CustomTranslationHashDto>();
    }

    /// <summary>
    /// Removes the object's translations; its hash stays until the next Insert(coId, hash).
    /// </summary>
    public void RemoveAll(int coId)
    {
        _dbManager.Query<CustomTranslationDto>(SqlRequestForDeleteEntriesByCoId, coId);
    }
}

[Table("CustomTranslationsTable")]
public class CustomTranslationDto
{
    [PrimaryKey]
    [AutoIncrement]
    public int PrKey { get; set; }

    [Indexed(Name = "CoIdName", Order = 1)]
    public int CoId { get; set; }

    [Indexed(Name = "CoIdName", Order = 2)]
    public string Name { get; set; }

    /// <summary>
    /// JSON object {language: text}.
    /// </summary>
    public string Value { get; set; }

    public CustomTranslationDto()
    {
    }

    public CustomTranslationDto(int coId, CustomTranslation data)
    {
        CoId = coId;
        Name = data.Name;
        Value = JsonConvert.SerializeObject(data.Value, Formatting.None);
    }
}

[Table("CustomTranslationHashesTable")]
public class CustomTranslationHashDto
{
    [PrimaryKey]
    public int CoId { get; set; }

    public string Hash { get; set; }
}
