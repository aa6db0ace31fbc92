/*
 * Stores custom instances, their attachments and comments, per-field journal records and named
 * flags in five SQLite tables reached through IDbManager, and rebuilds domain objects from the row
 * DTOs. Every read of an instance pairs its instance row with separate attachment and comment
 * queries keyed by CoId and CiId, so those three tables are linked only by those two columns.
 * Insert, InsertJournals and SaveFlag delete the matching rows before inserting, so repeated saves
 * replace data rather than add to it. Status columns hold Json.NET-serialized enum values, and
 * each status filter serializes its wanted value the same way before binding it. Condition-tree
 * filtering runs in memory after loading every instance of a CoId.
 */
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Extensions;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.SqLiteNet;

/// <summary>
/// Implements ICustomInstanceDao with raw parameterized SQL; its public methods are virtual where a
/// derived DAO may change table handling or save policy.
/// </summary>
public class CustomInstanceDaoStandard : ICustomInstanceDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceDaoStandard>();
    /// <summary>
    /// Scopes every row this DAO reads or writes in the shared flags table, so flag names only need
    /// to be unique within this resource.
    /// </summary>
    private const string ResourceName = "CustomInstancesFlags";
    /// <summary>
    /// Returned by GetAverageCountAttachments when either table is empty and no ratio can be
    /// computed.
    /// </summary>
    private const int DefaultAverageCountAttachments = 3;
    /// <summary>
    /// Get compares its retry counter against this with "&gt;", so with 0 a missing row is queried
    /// once more before giving up: two queries in total.
    /// </summary>
    private const int MaxAttemptsCount = 0;

    /// <summary>
    /// All table access goes through this manager; DELETE and UPDATE statements are also run
    /// through its Query method, and their results are discarded.
    /// </summary>
    protected readonly IDbManager _dbManager;

    #region SQL

    /// <summary>
    /// The statements below compare with "IS" rather than "=": in SQLite, IS also treats two NULLs
    /// as equal, so a NULL parameter matches NULL columns instead of matching nothing.
    /// </summary>
    private const string TableNameInstances = "CustomInstancesTable";
    private const string TableNameAttachments = "CustomAttachmentsTable";
    private const string TableNameComments = "CustomCommentsTable";
    private const string TableNameFlags = "FlagsTable";
    private const string TableNameJournals = "JournalDynamicParamsTable";

    private const string SqlRequestForInstanceByCoIdCiId = "SELECT * FROM "
                                                           + TableNameInstances
                                                           + " WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForInstanceByCoIdInitialCiId = "SELECT * FROM "
                                                                  + TableNameInstances
                                                                  + " WHERE CoId IS ? AND InitialCiId IS ?";

    private const string SqlRequestForDeleteInstanceByCoIdCiId = "DELETE FROM "
                                                                 + TableNameInstances
                                                                 + " WHERE CoId IS ? AND CiId IS ?";


    /// <summary>
    /// Pairing a bare "*" with MIN in one SQLite aggregate makes the other columns come from the
    /// row holding the smallest InitialCiId.
    /// </summary>
    private const string SqlRequestForMinCiIdByCoId = "SELECT *, MIN (InitialCiId) FROM "
                                                      + TableNameInstances
                                                      + " WHERE CoId IS ?";

    private const string SqlRequestForInstancesByCoId = "SELECT * FROM "
                                                        + TableNameInstances
                                                        + " WHERE CoId IS ?";

    private const string SqlRequestForInstancesByCoIdCreatedViewId = "SELECT * FROM "
                                                                     + TableNameInstances
                                                                     + " WHERE CoId IS ? AND CreatedViewId IS ?";

    /// <summary>
    /// The {0} placeholder is filled by string.Format with the comma-joined integer ids in
    /// GetSpecifiedList, so only the CoId is bound as a parameter.
    /// </summary>
    private const string SqlRequestForSpecifiedInstancesByCoIdCiIds = "SELECT * FROM "
                                                                       + TableNameInstances
                                                                       + " WHERE CoId IS ? AND CiId IN ({0})";

    private const string SqlRequestForSpecifiedInstancesByCoIdInitialIds = "SELECT * FROM "
                                                                            + TableNameInstances
                                                                            + " WHERE CoId IS ? AND InitialCiId IN ({0})";

    /// <summary>
    /// The six Status placeholders are bound in the order GetNotSyncList passes them; an instance
    /// counts as unsynced if it was never inserted or its status is any of those six.
    /// </summary>
    private const string SqlRequestForNotSyncInstancesByCoId = "SELECT * FROM "
                                                               + TableNameInstances
                                                               + " WHERE CoId IS ? AND (Inserted IS FALSE OR Status IS ? OR Status IS ?"
                                                               + " OR Status IS ? OR Status IS ? OR Status IS ? OR Status IS ?)";

    private const string SqlRequestForChangeStatus = "UPDATE "
                                                     + TableNameInstances
                                                     + " SET Status = ? WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForChangeLastModificationTime = "UPDATE "
                                                                   + TableNameInstances
                                                                   + " SET LastModificationTime = ? WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForChangeMessage = "UPDATE "
                                                      + TableNameInstances
                                                      + " SET Message = ? WHERE CoId IS ? AND CiId IS ?";

    /// <summary>
    /// As with the MIN query, SQLite fills the bare columns from the row with the largest Time;
    /// without GROUP BY it returns one row even when no instance matches.
    /// </summary>
    private const string SqlRequestForLastSubmittedInstanceByCoId = "SELECT *, MAX (Time) FROM "
                                                                    + TableNameInstances
                                                                    + " WHERE CoId IS ?";



    private const string SqlRequestForInstanceAttachmentsByCoId = "SELECT * FROM "
                                                                  + TableNameAttachments
                                                                  + " WHERE CoId IS ?";

    private const string SqlRequestForInstanceAttachmentsByCoIdStatus = "SELECT * FROM "
                                                                        + TableNameAttachments
                                                                        + " WHERE CoId IS ? AND Status IS ?";

    private const string SqlRequestForInstanceAttachmentsByCoIdCiId = "SELECT * FROM "
                                                                      + TableNameAttachments
                                                                      + " WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForInstanceAttachmentsByCoIdCiIdStatus = "SELECT * FROM "
                                                                            + TableNameAttachments
                                                                            + " WHERE CoId IS ? AND CiId IS ? AND Status IS ?";

    private const string SqlRequestForDeleteInstanceAttachmentsByCoIdCiId = "DELETE FROM "
                                                                            + TableNameAttachments
                                                                            + " WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForDeleteInstanceAttachmentsByCoIdCiIdStatus = "DELETE FROM "
                                                                                  + TableNameAttachments
                                                                                  + " WHERE CoId IS ? AND CiId IS ? AND Status IS ?";

    private const string SqlRequestForInstanceAttachmentByFileName = "SELECT * FROM "
                                                                     + TableNameAttachments
                                                                     + " WHERE FileName IS ?";

    private const string SqlRequestForDeleteInstanceAttachmentsByCoIdCiIdId = "DELETE FROM "
                                                                              + TableNameAttachments
                                                                              + " WHERE CoId IS ? AND CiId IS ? AND Id IS ?";



    private const string SqlRequestForInstanceCommentsByCoIdCiId = "SELECT * FROM "
                                                                   + TableNameComments
                                                                   + " WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForInstanceCommentsByCoIdCiIdStatus = "SELECT * FROM "
                                                                         + TableNameComments
                                                                         + " WHERE CoId IS ? AND CiId IS ? AND Status IS ?";

    private const string SqlRequestForInstanceCommentsByCoIdStatus = "SELECT * FROM "
                                                                          + TableNameComments
                                                                          + " WHERE CoId IS ? AND Status IS ?";

    private const string SqlRequestForDeleteInstanceCommentsByCoIdCiIdId = "DELETE FROM "
                                                                           + TableNameComments
                                                                           + " WHERE CoId IS ? AND CiId IS ? AND Id IS ?";

    private const string SqlRequestForDeleteInstanceCommentsByCoIdCiId = "DELETE FROM "
                                                                         + TableNameComments
                                                                         + " WHERE CoId IS ? AND CiId IS ?";

    /// <summary>
    /// Flags are looked up by both ResourceName and FlagName, which lets other resources share the
    /// table.
    /// </summary>
    private const string SqlRequestForFlagValueByName = "SELECT * FROM "
                                                                  + TableNameFlags
                                                                  + " WHERE ResourceName IS ? AND FlagName IS ?";

    private const string SqlRequestForJournalDynamicParamsByCoIdCiIdFieldId = "SELECT * FROM "
                                                                              + TableNameJournals
                                                                              + " WHERE CoId IS ? AND CiId IS ? AND FieldId IS ?";

    private const string SqlRequestForDeleteJournalsByCoIdCiIdFieldId = "DELETE FROM "
                                                                         + TableNameJournals
                                                                         + " WHERE CoId IS ? AND CiId IS ? AND FieldId IS ?";
    #endregion


    public CustomInstanceDaoStandard(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    #region Common

    /// <summary>
    /// Empties all five tables, including flags, so any saved flag values are lost too.
    /// </summary>
    public virtual void ClearTables()
    {
        _dbManager.ClearTable<CustomInstanceDto>();
        _dbManager.ClearTable<CustomAttachmentDto>();
        _dbManager.ClearTable<CustomCommentDto>();
        _dbManager.ClearTable<JournalDynamicParamDto>();
        _dbManager.ClearTable<FlagsDto>();
    }

    /// <summary>
    /// Replaces any stored copy of the instance: the delete also drops its old attachments and
    /// comments, then the new ones are written with the instance's CiId as their link.
    /// timeOfLastSync is passed only to the instance DTO.
    /// </summary>
    public virtual void Insert(int coId, CustomInstance instance, long timeOfLastSync)
    {
        DeleteInstance(coId, instance.CiId);
        _dbManager.Insert(new CustomInstanceDto(coId, instance, timeOfLastSync));
        instance.Attachments.ToList().ForEach(attachment =>
        {
            _dbManager.Insert(new CustomAttachmentDto(coId, instance.CiId, attachment));
        });
        instance.Comments.ToList().ForEach(comment =>
        {
            _dbManager.Insert(new CustomCommentDto(coId, instance.CiId, comment));
        });
    }

    /// <summary>
    /// Returns null when nothing matches or a query throws; the exception is logged, not rethrown.
    /// </summary>
    public CustomInstance? Get(int coId, int ciId)
    {
        try
        {
            var instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForInstanceByCoIdCiId,
                (object?) coId, ciId);
            var count = 0;

            // With MaxAttemptsCount at 0, the first pass increments count to 1 and queries again,
            // and the second pass returns; a hit on either query exits the loop.
            while (instanceDtoList.Count == 0)
            {
                if (count > MaxAttemptsCount)
                {
                    // A negative ciId is also tried as an InitialCiId, so an instance can still be
                    // found by its initial id after its CiId has changed.
                    return ciId < 0 ? GetInitial(coId, ciId) : null;
                }
                
                count++;
                instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForInstanceByCoIdCiId,
                    (object?) coId, ciId);
            }

            // Only the first row is used if several share CoId and CiId.
            var instanceDto = instanceDtoList[0];
            var attachments = GetAttachments(coId, ciId);
            var comments = GetComments(coId, ciId);
            return new CustomInstanceStandard(instanceDto, attachments, comments);
        }
        catch (Exception ex)
        {
            Logger.Error($"Get throw {ex.Message} {ex.StackTrace}", ex);
            return null;
        }
    }

    /// <summary>
    /// Returns the smallest InitialCiId stored for the CoId, or 0 when the query yields no row.
    /// </summary>
    public int GetMinCiId(int coId)
    {
        var instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForMinCiIdByCoId,
            (object?) coId);
        return instanceDtoList.Count == 0 ? 0 : instanceDtoList[0].InitialCiId;
    }

    /// <summary>
    /// Removes the instance row and then every attachment and comment row with the same CoId and
    /// CiId.
    /// </summary>
    public virtual void DeleteInstance(int coId, int ciId)
    {
        _dbManager.Query<CustomInstanceDto>(SqlRequestForDeleteInstanceByCoIdCiId,
        (object?)coId, ciId);
        DeleteAttachments(coId, ciId);
        DeleteComments(coId, ciId);
    }

    /// <summary>
    /// The status is serialized the same way the status filters in GetNotSyncList serialize theirs,
    /// so updated rows still match those filters.
    /// </summary>
    public void UpdateStatus(int coId, int ciId, CustomInstanceStatuses status)
    {
        var statusStr = JsonConvert.SerializeObject(status, Formatting.None);
        _dbManager.Query<CustomInstanceDto>(SqlRequestForChangeStatus,
            statusStr, (object?) coId, ciId);
    }

    public void UpdateLastModificationTime(int coId, int ciId, long time)
    {
        _dbManager.Query<CustomInstanceDto>(SqlRequestForChangeLastModificationTime,
            time, (object?) coId, ciId);
    }

    /// <summary>
    /// A null message is stored as an empty string.
    /// </summary>
    public void UpdateMessage(int coId, int ciId, string? message)
    {
        _dbManager.Query<CustomInstanceDto>(SqlRequestForChangeMessage,
            message ?? string.Empty, (object?) coId, ciId);
    }

    /// <summary>
    /// Costs one instance query plus two queries per instance, for its attachments and comments.
    /// </summary>
    public IList<CustomInstance> GetList(int coId)
    {
        var recordDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForInstancesByCoId,
            (object?) coId);
        return GetInstancesFromDtoList(recordDtoList);
    }

    /// <summary>
    /// Negative ids are treated as initial ids. Example: ids [5, -2] query CiId IN (5,-2) and
    /// InitialCiId IN (5,-2); if the second query finds a row with InitialCiId -2 and Id 7, -2 is
    /// replaced by 7. The inner Join then keeps the order of ids, drops ids with no matching DTO
    /// Id, and builds each instance with its attachments and comments.
    /// </summary>
    public IList<CustomInstance> GetSpecifiedList(IList<int> ids, int coId)
    {
        var inClause = string.Join(",", ids);
        var instanceDtoList = _dbManager.Query<CustomInstanceDto>(
            string.Format(SqlRequestForSpecifiedInstancesByCoIdCiIds, inClause), (object?) coId);
        var additional = _dbManager.Query<CustomInstanceDto>(string.Format(
            SqlRequestForSpecifiedInstancesByCoIdInitialIds, inClause), (object?) coId);
        // Rows found through InitialCiId are merged into the CiId results, skipping any whose Id
        // is already there.
        AddRange(instanceDtoList, additional);
        var result = ids
            .Select(i => i >= 0 ? i : additional.FirstOrDefault(x => x.InitialCiId == i)?.Id ?? i)
            .ToList()
            .Join(instanceDtoList, i => i, dto => dto.Id,
            (i, dto) =>
            {
                var attachments = GetAttachments(dto.CoId, dto.CiId);
                var comments = GetComments(dto.CoId, dto.CiId);
                return new CustomInstanceStandard(dto, attachments, comments);
            }).Cast<CustomInstance>().ToList();
        return result;
    }

    public IList<CustomInstance> GetSpecifiedList(int coId, int createdViewId)
    {
        var instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForInstancesByCoIdCreatedViewId,
            (object?) coId, createdViewId);
        return GetInstancesFromDtoList(instanceDtoList);
    }

    /// <summary>
    /// Statuses are serialized in the same order as the placeholders in
    /// SqlRequestForNotSyncInstancesByCoId.
    /// </summary>
    public IList<CustomInstance> GetNotSyncList(int coId)
    {
        var instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForNotSyncInstancesByCoId,
            (object?) coId, 
            JsonConvert.SerializeObject(CustomInstanceStatuses.Creating, Formatting.None),
            JsonConvert.SerializeObject(CustomInstanceStatuses.Fail, Formatting.None),
            JsonConvert.SerializeObject(CustomInstanceStatuses.Draft, Formatting.None),
            JsonConvert.SerializeObject(CustomInstanceStatuses.AutoFill, Formatting.None),
            JsonConvert.SerializeObject(CustomInstanceStatuses.Edit, Formatting.None),
            JsonConvert.SerializeObject(CustomInstanceStatuses.Deleting, Formatting.None));
        return GetInstancesFromDtoList(instanceDtoList);
    }

    /// <summary>
    /// Picks the instance with the largest Time for the CoId; errors are logged and give null.
    /// </summary>
    public CustomInstance? GetLastSubmitted(int coId)
    {
        try
        {
            var lastInstanceDto = _dbManager.Query<CustomInstanceDto>(SqlRequestForLastSubmittedInstanceByCoId,
            (object?)coId).FirstOrDefault();
            // The aggregate query returns one row even when the CoId has no instances, so a row
            // whose CoId is not positive is treated as no result.
            if (lastInstanceDto is null || lastInstanceDto.CoId <= 0)
                return null;
            var attachments = GetAttachments(coId, lastInstanceDto.CiId);
            var comments = GetComments(coId, lastInstanceDto.CiId);
            return new CustomInstanceStandard(lastInstanceDto, attachments, comments);
        }
        catch (Exception ex)
        {
            Logger.Error($"GetLastSubmitted throw {ex.Message} {ex.StackTrace}", ex);
            return null;
        }
    }

    /// <summary>
    /// Always true here; derived DAOs can override it.
    /// </summary>
    public virtual bool CanSaveRecordsFor(int coId)
    {
        return true;
    }

    /// <summary>
    /// Loads and builds every instance of the CoId, then keeps those matching all top-level
    /// conditions and returns their Ids. An empty condition list keeps all instances.
    /// </summary>
    public virtual IList<int> GetList(int coId, IList<ICondition> conditions)
    {
        return GetList(coId).Where(instance => conditions.All(x => Matches(instance, x)))
            .Select(instance => instance.Id).ToList();
    }

    #endregion


    #region Attachments

    public IList<CustomAttachment> GetAttachments(int coId)
    {
        var attachmentDtoList = _dbManager.Query<CustomAttachmentDto>(SqlRequestForInstanceAttachmentsByCoId,
            (object?) coId);
        return GetAttachmentsFromDtoList(attachmentDtoList);
    }

    public IList<CustomAttachment> GetAttachments(int coId, CustomAttachmentStatuses status)
    {
        var statusStr = JsonConvert.SerializeObject(status, Formatting.None);
        var attachmentDtoList = _dbManager.Query<CustomAttachmentDto>(SqlRequestForInstanceAttachmentsByCoIdStatus,
            (object?) coId, statusStr);
        return GetAttachmentsFromDtoList(attachmentDtoList);
    }

    public IList<CustomAttachment> GetAttachments(int coId, int ciId, CustomAttachmentStatuses status)
    {
        var statusStr = JsonConvert.SerializeObject(status, Formatting.None);
        var attachmentDtoList = _dbManager.Query<CustomAttachmentDto>(SqlRequestForInstanceAttachmentsByCoIdCiIdStatus,
            (object?) coId, ciId, statusStr);
        return GetAttachmentsFromDtoList(attachmentDtoList);
    }

    public void DeleteAttachmentsBy(int coId, int ciId, CustomAttachmentStatuses status)
    {
        var statusStr = JsonConvert.SerializeObject(status, Formatting.None);
        _dbManager.Query<CustomAttachmentDto>(SqlRequestForDeleteInstanceAttachmentsByCoIdCiIdStatus,
            (object?) coId, ciId, statusStr);
    }

    /// <summary>
    /// Rounds up. Example: 10 attachments over 4 instances gives 2.5, returned as 3. If either
    /// count is 0, the default of 3 is returned.
    /// </summary>
    public int GetAverageCountAttachments()
    {
        var instancesCount = _dbManager.Count<CustomInstanceDto>();
        var attachmentsCount = _dbManager.Count<CustomAttachmentDto>();
        return attachmentsCount == 0 || instancesCount == 0
               ? DefaultAverageCountAttachments
               : Convert.ToInt32(Math.Ceiling((double)attachmentsCount / instancesCount));
    }

    /// <summary>
    /// Searches all CoIds by file name and builds an attachment from the first match, or returns
    /// null.
    /// </summary>
    public CustomAttachment? GetAttachmentBy(string fileName)
    {
        var dtoList = _dbManager.Query<CustomAttachmentDto>(SqlRequestForInstanceAttachmentByFileName, (object?) fileName);
        return dtoList.Count != 0 ? new CustomAttachmentStandard(dtoList.FirstOrDefault()!) : null;
    }

    /// <summary>
    /// Deletes a single attachment row, matched by its CoId, CiId and Id.
    /// </summary>
    public void DeleteAttachment(CustomAttachment attachment)
    {
        _dbManager.Query<CustomAttachmentDto>(SqlRequestForDeleteInstanceAttachmentsByCoIdCiIdId,
            (object?) attachment.CoId, attachment.CiId, attachment.Id);
    }

    #endregion

    #region Comments

    public IList<CustomComment> GetComments(int coId, int ciId, CustomCommentStatuses status)
    {
        var statusStr = JsonConvert.SerializeObject(status, Formatting.None);
        var commentDtoList = _dbManager.Query<CustomCommentDto>(SqlRequestForInstanceCommentsByCoIdCiIdStatus,
            (object?) coId, ciId, statusStr);
        return GetCommentsFromDtoList(commentDtoList);
    }

    public IList<CustomComment> GetComments(int coId, CustomCommentStatuses status)
    {
        var statusStr = JsonConvert.SerializeObject(status, Formatting.None);
        var commentDtoList = _dbManager.Query<CustomCommentDto>(SqlRequestForInstanceCommentsByCoIdStatus,
            (object?) coId, statusStr);
        return GetCommentsFromDtoList(commentDtoList);
    }

    public void DeleteComment(int coId, int ciId, int id)
    {
        _dbManager.Query<CustomCommentDto>(SqlRequestForDeleteInstanceCommentsByCoIdCiIdId,
            (object?) coId, ciId, id);
    }

    #endregion

    public int GetInstancesCount()
    {
        return _dbManager.Count<CustomInstanceDto>();
    }

    /// <summary>
    /// Returns the FlagValue of the first matching row, or an empty string when the flag has no
    /// row.
    /// </summary>
    public string GetFlag(string flagName)
    {
        var values = _dbManager.Query<FlagsDto>(SqlRequestForFlagValueByName,
           ResourceName, (object?)flagName);
        return values.Count > 0 ? values.FirstOrDefault()?.FlagValue : string.Empty;
    }

    /// <summary>
    /// Removes any existing row by its primary key before inserting, so each flag name keeps one
    /// row under this resource.
    /// </summary>
    public void SaveFlag(string flagName, string flagValue)
    {
        var row = _dbManager.Query<FlagsDto>(SqlRequestForFlagValueByName,
            ResourceName, (object?)flagName).FirstOrDefault();
        if (row is not null)
            _dbManager.Remove<FlagsDto>(row.PrKey);
        _dbManager.Insert(new FlagsDto(ResourceName, flagName, flagValue));
    }

    /// <summary>
    /// Replaces the whole set of journal records for this CoId, CiId and FieldId; an empty list
    /// just clears them.
    /// </summary>
    public void InsertJournals(int coId, int ciId, int fieldId, IList<IJournalDynamicParam> records)
    {
        DeleteJournals(coId, ciId, fieldId);
        foreach (var record in records)
        {
            _dbManager.Insert(new JournalDynamicParamDto(coId, ciId, fieldId, record));
        }
    }

    public IList<IJournalDynamicParam> GetJournals(int coId, int ciId, int fieldId)
    {
        var dtoList = _dbManager.Query<JournalDynamicParamDto>(SqlRequestForJournalDynamicParamsByCoIdCiIdFieldId,
            (object?)coId, ciId, fieldId);
        return GetJournalDynamicParamsFromDtoList(dtoList);
    }

    #region private

    /// <summary>
    /// A null sequence gives an empty list; each record costs two further queries for attachments
    /// and comments.
    /// </summary>
    private IList<CustomInstance> GetInstancesFromDtoList(IEnumerable<CustomInstanceDto> records)
    {
        var instances = new List<CustomInstance>();
        if (records != null)
        {
            records.ToList().ForEach(x =>
            {
                var attachments = GetAttachments(x.CoId, x.CiId);
                var comments = GetComments(x.CoId, x.CiId);
                instances.Add(new CustomInstanceStandard(x, attachments, comments));
            });
        }
        return instances;
    }

    /// <summary>
    /// Looks the instance up by InitialCiId, querying at most twice, and loads attachments and
    /// comments under the row's current CiId, not the initial id.
    /// </summary>
    private CustomInstance? GetInitial(int coId, int initialCiId)
    {
        try
        {
            var instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForInstanceByCoIdInitialCiId,
            (object?)coId, initialCiId);
            var count = 0;

            while (instanceDtoList.Count == 0)
            {
                if (count > 0)
                    return null;
                count++;
                instanceDtoList = _dbManager.Query<CustomInstanceDto>(SqlRequestForInstanceByCoIdInitialCiId,
                (object?)coId, initialCiId);
            }

            var instanceDto = instanceDtoList[0];
            var ciId = instanceDto.CiId;
            var attachments = GetAttachments(coId, ciId);
            var comments = GetComments(coId, ciId);
            return new CustomInstanceStandard(instanceDto, attachments, comments);
        }
        catch (Exception ex)
        {
            Logger.Error($"GetInitial throw {ex.Message} {ex.StackTrace}", ex);
            return null;
        }
    }

    /// <summary>
    /// Adds each row from additional whose Id is not already in result, keeping result's order
    /// first.
    /// </summary>
    private void AddRange(IList<CustomInstanceDto> result, IList<CustomInstanceDto> additional)
    {
        foreach (var customInstanceDto in additional)
        {
            if (!result.Select(x => x.Id).Contains(customInstanceDto.Id))
            {
                result.Add(customInstanceDto);
            }
        }
    }

    /// <summary>
    /// Evaluates a condition tree recursively. An empty OR or AND group matches everything, and an
    /// instance missing the condition's alias fails every operand condition.
    /// </summary>
    private static bool Matches(CustomInstance instance, ICondition condition)
    {
        if (condition is DisjunctionCondition or)
        {
            return or.IsEmpty || or.Conditions.Any(x => Matches(instance, x));
        }
        if (condition is ConjunctionCondition and)
        {
            return and.IsEmpty || and.Conditions.All(x => Matches(instance, x));
        }
        // Parameters are matched to the condition by Alias; the first one with that alias is used.
        var param = instance.DynamicParams.FirstOrDefault(x => Equals(x.Alias, condition.Alias));
        // A range condition tests the instance Id, so it needs no parameter.
        if (param is null && condition is not RangeCondition)
            return false;
        // An operand not covered below, or a non-range condition of another type, leaves this
        // false.
        var isTrue = false;
        // For the four comparison operators, any listed value can satisfy the test, either through
        // the parameter's numeric Value or through its DefaultValue Id.
        if (condition is OperandCondition { Operand: ">" } gt)
        {
            isTrue = gt.Values.Any(x => param.Value is not null &&
                                               param.Value.ToNumeric() > x.ToNumeric() ||
                                               param.DefaultValue?.Id > x.ToNumeric());
        }
        else if (condition is OperandCondition { Operand: ">=" } gtOrEq)
        {
            isTrue = gtOrEq.Values.Any(x => param.Value is not null &&
                                                      param.Value.ToNumeric() >= x.ToNumeric() ||
                                                      param.DefaultValue?.Id >= x.ToNumeric());
        }
        else if (condition is OperandCondition { Operand: "<" } lt)
        {
            isTrue = lt.Values.Any(x => param.Value is not null &&
                                               param.Value.ToNumeric() < x.ToNumeric() ||
                                               param.DefaultValue?.Id < x.ToNumeric());
        }
        else if (condition is OperandCondition { Operand: "<=" } ltOrEq)
        {
            isTrue = ltOrEq.Values.Any(x => param.Value is not null &&
                                                      param.Value.ToNumeric() <= x.ToNumeric() ||
                                                      param.DefaultValue?.Id <= x.ToNumeric());
        }
        else if (condition is OperandCondition { Operand: "!=" } nEqual)
        {
            // True if some value differs from both the Value and the DefaultValue Id. With no
            // values, "!=" instead means the parameter is not null or empty.
            isTrue = nEqual.Values.Any(
                x => !Equals(param.Value, x) &&
                     !Equals(param.DefaultValue?.Id, x.ToNumeric())) ||
                     nEqual.Values.Count == 0 && !param.IsNullOrEmpty();
        }
        else if (condition is OperandCondition { Operand: "=" } equal)
        {
            // Single quotes are trimmed from both sides before comparing, so 'abc' equals abc.
            // With no values, "=" instead means the parameter is null or empty.
            isTrue = equal.Values.Any(
                x => Equals(param.Value?.Trim('\''), x?.Trim('\'')) ||
                     Equals(param.DefaultValue?.Id, x?.ToNumeric())) ||
                     equal.Values.Count == 0 && param.IsNullOrEmpty();
        }
        else if (condition is OperandCondition { Operand: "IN" } inOper)
        {
            // An empty value list never matches IN.
            isTrue = inOper.Values.Any(x => Equals(param.Value, x) ||
                                                Equals(param.DefaultValue?.Id, x.ToNumeric()));
        }
        else if (condition is OperandCondition { Operand: "NOTIN" } notInOper)
        {
            // Every value must differ from both Value and DefaultValue Id, and a null or empty
            // parameter always passes. An empty value list also passes, since All is true on an
            // empty sequence.
            isTrue = notInOper.Values.All(x => !Equals(param.Value, x) &&
                                                   !Equals(param.DefaultValue?.Id, x.ToNumeric()) ||
                                               param.IsNullOrEmpty());
        }
        else if (condition is RangeCondition rangeCondition)
        {
            // Tests only instance.Id; the looked-up parameter is not used.
            isTrue = rangeCondition.Ids.Contains(instance.Id);
        }

        return isTrue;
    }

    private void DeleteAttachments(int coId, int ciId)
    {
        _dbManager.Query<CustomAttachmentDto>(SqlRequestForDeleteInstanceAttachmentsByCoIdCiId,
            (object?)coId, ciId);
    }

    /// <summary>
    /// Private overload used by every instance-building path to load all attachments of one
    /// instance, whatever their status.
    /// </summary>
    private IList<CustomAttachment> GetAttachments(int coId, int ciId)
    {
        var attachmentDtoList = _dbManager.Query<CustomAttachmentDto>(SqlRequestForInstanceAttachmentsByCoIdCiId,
                (object?)coId, ciId);
        return GetAttachmentsFromDtoList(attachmentDtoList);
    }

    private IList<CustomAttachment> GetAttachmentsFromDtoList(IEnumerable<CustomAttachmentDto> attachmentDtoList)
    {
        return attachmentDtoList.Select(x => new CustomAttachmentStandard(x)).Cast<CustomAttachment>().ToList();
    }

    private void DeleteComments(int coId, int ciId)
    {
        _dbManager.Query<CustomCommentDto>(SqlRequestForDeleteInstanceCommentsByCoIdCiId,
            (object?)coId, ciId);
    }

    /// <summary>
    /// Private overload that loads all comments of one instance, whatever their status, for
    /// building instances.
    /// </summary>
    private IList<CustomComment> GetComments(int coId, int ciId)
    {
        var commentDtoList = _dbManager.Query<CustomCommentDto>(SqlRequestForInstanceCommentsByCoIdCiId,
                (object?)coId, ciId);
        return GetCommentsFromDtoList(commentDtoList);
    }

    private IList<CustomComment> GetCommentsFromDtoList(IEnumerable<CustomCommentDto> commentDtoList)
    {
        return commentDtoList.Select(x => new CustomCommentStandard(x)).Cast<CustomComment>().ToList();
    }

    private void DeleteJournals(int coId, int ciId, int fieldId)
    {
        _dbManager.Query<JournalDynamicParamDto>(SqlRequestForDeleteJournalsByCoIdCiIdFieldId, (object?)coId, ciId, fieldId);
    }

    private IList<IJournalDynamicParam> GetJournalDynamicParamsFromDtoList(IEnumerable<JournalDynamicParamDto> dtoList)
    {
        return dtoList.Select(x => new JournalDynamicParamStandard(x)).Cast<IJournalDynamicParam>().ToList();
    }

    #endregion
}
