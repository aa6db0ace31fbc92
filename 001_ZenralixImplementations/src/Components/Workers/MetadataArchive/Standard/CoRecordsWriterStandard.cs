/*
 * Writes batches of custom-object records back to their instances, one record at a time. Save
 * loads the object's field list into _coFields, and each record then runs through three steps: a
 * lookup of its instance by id, BuildFieldHolders to turn the record's attributes into one value
 * holder per field, and SetCustomFieldsValues on the controller. Save must run before any
 * per-record step, because BuildFieldHolders reads the field list that Save stored.
 */
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Workers.MetadataArchiveWorkers;

namespace Zenralix.Implementations.Components.Workers.MetadataArchive.Standard;

/// <summary>
/// 標準 CoRecordsWriter — 按 coId 批次將 CoRecord attributes 寫回 CO 記錄。
///
/// C# 實作：
///   IdAlias = "id"，InsertedAlias = "__inserted"
///   呼叫 ICustomInstanceController.SetCustomFieldsValues 寫入資料。
/// </summary>
public class CoRecordsWriterStandard : ICoRecordsWriter
{
    private static readonly Zenralix.Interfaces.Components.Logger.IAppLogger Logger = 
        Zenralix.Interfaces.Components.Logger.LoggerFactoryWrapper.GetLogger<CoRecordsWriterStandard>();
    private const string IdAlias       = "id";
    private const string InsertedAlias = "__inserted";

    private readonly ICustomInstanceController _instanceController;
    private readonly ICacheLogic               _fieldCache;
    private readonly IFieldsCalculationHelper  _fieldsCalculationHelper;
    /// <summary>
    /// Set by each Save call and read by BuildFieldHolders. It is shared by every record in the
    /// batch and replaced on the next Save.
    /// </summary>
    private IList<ICustomField>                _coFields;

    public CoRecordsWriterStandard(
        ICustomInstanceController instanceController,
        ICacheLogic fieldCache,
        IFieldsCalculationHelper fieldsCalculationHelper)
    {
        _instanceController      = instanceController;
        _fieldCache              = fieldCache;
        _fieldsCalculationHelper = fieldsCalculationHelper;
    }

    public void Save(int coId, IList<CustomObjectRecord> records)
    {
        // A null or empty batch returns before the field lookup and before any logging.
        if (records == null || records.Count == 0) return;

        Logger.Trace($"Start save batch of records object.id: {coId}, records.size: {records.Count}");

        _coFields = _fieldCache.GetFieldsBy(coId);

        // A failure on one record is logged and the loop moves on, so the remaining records of the
        // batch are still saved.
        foreach (var record in records)
            try { SaveRecord(coId, record); }
            catch (Exception e) { Logger.Error($"{e.Message} {e.StackTrace}", e); }

        Logger.Trace($"Finish save batch of records object.id: {coId}");
    }

    /// <summary>
    /// 逐筆寫入 CO 記錄：
    ///   1. 讀取 attributes key === "id"，無效則略過
    ///   2. 讀取 attributes key === "__inserted" 布林旗標
    ///   3. 取得本機 Instance 後以 CustomInstanceController.SetCustomFieldsValues 寫入欄位
    /// </summary>
    private void SaveRecord(int coId, CustomObjectRecord record)
    {
        // Records with no attributes are skipped without logging. If two attributes share a key,
        // ToDictionary throws, and Save logs it as that record's failure.
        if (record?.Attributes == null || record.Attributes.Count == 0) return;

        // 將 List<KeyValuePair<string,object>> 轉為可查找的 IDictionary
        var recordWorkAttrs = record.Attributes.ToDictionary(field => field.Key, field => field.Value);

        // The id must parse as an int. A value such as "12" passes, but "12.0" or "abc" fails, and
        // the record is skipped with an error.
        if (!recordWorkAttrs.TryGetValue(IdAlias, out var idValue) ||
            !int.TryParse(idValue.ToString(), out var id))
        {
            Logger.Error("CoRecord without id is ignored");
            return;
        }

        // 讀取 _inserted 旗標
        bool insertFlag = false;
        // A missing or unparsable flag leaves insertFlag false, because bool.TryParse writes false
        // when it fails.
        if (recordWorkAttrs.TryGetValue(InsertedAlias, out var insValue))
            bool.TryParse(insValue.ToString(), out insertFlag);

        // 查詢本機 Instance（取得 CIId 及既有動態參數）
        var newOrCoInstance = CreateLocalInstance(coId, id, insertFlag);

        // 將 record attributes 寫入欄位
        var dynamicParams = BuildFieldHolders(newOrCoInstance.DynamicParams, recordWorkAttrs);
        // Writes to the CiId of the instance that was looked up, not to the id read from the
        // record.
        _instanceController.SetCustomFieldsValues(coId, newOrCoInstance.CiId, dynamicParams);
    }

    /// <summary>
    /// 取得或建立本機 Instance 物件。
    /// </summary>
    private CustomInstance CreateLocalInstance(int coId, int ciId, bool inserted)
    {
        // The holder carries no field values. It only tells GetInstanceBy which object, which id
        // and which inserted flag to resolve.
        var holder = new CustomInstanceValueHolder
        {
            CoId = coId,
            Id = ciId,
            Inserted = inserted,
            DynamicParamsValueHolders = new List<CustomFieldValueHolder>()
        };
        return _instanceController.GetInstanceBy(holder);
    }

    private IList<CustomFieldValueHolder> BuildFieldHolders(
        IList<CustomDynamicParam> dynamicParams,
        IDictionary<string, object> inputParams)
    {
        // Yields one holder per field of the object, in the field-list order. Each field is
        // matched to its dynamic parameter by Id and to an input attribute by exact,
        // case-sensitive alias. For example, with fields A and B and input holding only A, two
        // holders come back, and B's values are calculated from a null input.
        return _coFields.Select(field =>
                new { field, dynParam = dynamicParams?.FirstOrDefault(x => x.Id == field.Id) })
            .Select(x => new
            {
                x.field,
                x.dynParam,
                item = inputParams?.FirstOrDefault(field => field.Key.Equals(x.field.Alias))
            })
            .Select(holder => new CustomFieldValueHolder
            {
                FieldValue = _fieldsCalculationHelper.CalculateValueStr(holder.field, holder.item?.Value, holder.dynParam),
                FieldVisibleValue = _fieldsCalculationHelper.CalculateVisibleValue(holder.field, holder.item?.Value, holder.dynParam, true),
                FieldAlias = holder.field.Alias,
                DynParamId = holder.field.Id,
                FieldType = holder.field.FieldType
            })
            .ToList();
    }
}
