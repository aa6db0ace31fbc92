/*
 * Stores custom field definitions in one SQLite table through an IDbManager, and looks them up by
 * field id or alias together with the owning coId. Writes turn each ICustomField into a
 * CustomFieldDto, which flattens type-specific settings into columns and JSON strings. Reads run
 * parameterized queries and rebuild a concrete field object by deserializing the stored FieldType
 * and choosing the matching Standard class. Get and GetList catch failures, log them and return
 * null or a partial list. Insert, Remove and ClearTable let exceptions reach the caller, and
 * InsertAll logs them before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Implementations.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao
{
    public class CustomFieldDaoSqLiteNet : ICustomFieldDao
    {
        /// <summary>
        /// Must equal the Table attribute on CustomFieldDto; otherwise the hand-written queries
        /// would hit a different table than Insert and ClearTable, which go by the DTO type.
        /// </summary>
        private const string TableName = "CustomFieldsTable";
        /// <summary>
        /// IS is used instead of =, so a NULL column also matches a bound NULL. The ? placeholders
        /// are filled in order from the arguments given to Query, and nameof keeps the column names
        /// tied to the DTO properties.
        /// </summary>
        private const string SqlRequestForFieldByIdCoId = $"SELECT * FROM {TableName} WHERE " +
                                                          $"{nameof(CustomFieldDto.Id)} IS ? " +
                                                          $"AND {nameof(CustomFieldDto.CoId)} IS ?";
        private const string SqlRequestForFieldByAliasCoId = $"SELECT * FROM {TableName} WHERE " +
                                                             $"{nameof(CustomFieldDto.Alias)} IS ? " +
                                                             $"AND {nameof(CustomFieldDto.CoId)} IS ?";
        private const string SqlRequestForFieldsByCoId = $"SELECT * FROM {TableName} WHERE " +
                                                         $"{nameof(CustomFieldDto.CoId)} IS ?";
        private const string SqlRequestForDeleteFieldsByCoId = $"DELETE FROM {TableName} WHERE " +
                                                               $"{nameof(CustomFieldDto.CoId)} IS ?";
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomFieldDaoSqLiteNet>();
        private readonly IDbManager _dbManager;

        public CustomFieldDaoSqLiteNet(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        /// <summary>
        /// Not wrapped in try/catch, so a database failure reaches the caller; InsertAll logs it
        /// first and then rethrows.
        /// </summary>
        public void Insert(ICustomField data, int coId)
        {
            _dbManager.Insert<CustomFieldDto>(new CustomFieldDto(data, coId));
        }

        /// <summary>
        /// The whole list is converted before inserting, so one bad item stops the insert; any
        /// failure is logged and rethrown to the caller.
        /// </summary>
        public void InsertAll(IList<ICustomField> data, int coId)
        {
            try
            {
                _dbManager.InsertAll(data.Select(x => new CustomFieldDto(x, coId)).ToList());
            }
            catch (Exception e)
            {
                Logger.Error($"InsertAll throws {e.Message} {e.StackTrace}", e);
                throw;
            }
        }

        public ICustomField? Get(int id, int coId)
        {
            try
            {
                // Arguments go in placeholder order: id, then coId.
                var requestResult = _dbManager.Query<CustomFieldDto>(SqlRequestForFieldByIdCoId, id, coId);
                if (requestResult.Count == 0)
                {
                    Logger.Debug($"Returns null value for coId = '{coId}' and fieldId = '{id}'");
                    return null;
                }

                // More than one row can share an id and coId, because only PrKey is unique. The
                // first row returned wins, and the query sets no order.
                return ReturnCustomFieldStandardWithCurrentType(requestResult[0]);
            }
            catch (Exception e)
            {
                Logger.Error($"{e.Message} {e.StackTrace}", e);
                // A failure returns null just like a missing row, so callers cannot tell the two
                // apart.
                return null;
            }
        }

        public ICustomField? Get(string alias, int coId)
        {
            try
            {
                var requestResult = _dbManager.Query<CustomFieldDto>(SqlRequestForFieldByAliasCoId, alias, coId);
                if (requestResult.Count == 0)
                {
                    Logger.Debug($"Returns null value for coId = '{coId}' and alias = '{alias}'");
                    return null;
                }

                // As with the id lookup, the first of several rows matching the alias and coId is
                // used.
                return ReturnCustomFieldStandardWithCurrentType(requestResult[0]);
            }
            catch (Exception e)
            {
                Logger.Error($"{e.Message} {e.StackTrace}", e);
                return null;
            }
        }

        public IList<ICustomField> GetList(int coId)
        {
            // The result is created before the try, so the method returns an empty list, never
            // null, even when the query fails.
            var result = new List<ICustomField>();
            try
            {
                var requestResult = _dbManager.Query<CustomFieldDto>(SqlRequestForFieldsByCoId, coId);
                if (requestResult != null && requestResult.Count > 0)
                {
                    foreach (var dto in requestResult)
                    {
                        // Each row is converted on its own. A row whose FieldType cannot be read
                        // is logged with its contents and skipped, and the remaining rows are
                        // still returned.
                        try
                        {
                            result.Add(ReturnCustomFieldStandardWithCurrentType(dto));
                        }
                        catch (Exception e)
                        {
                            Logger.Error($"GetList failed to process: [{dto.Stringify()}]." +
                                $"\nError: {e.Message} {e.StackTrace}", e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"{e.Message} {e.StackTrace}", e);
            }
            return result;
        }

        public void Remove(int coId)
        {
            // The DELETE runs through Query, and its typed result is discarded; only the change to
            // the table matters. Errors are not caught here.
            _dbManager.Query<CustomFieldDto>(SqlRequestForDeleteFieldsByCoId, coId);
        }


        public void ClearTable()
        {
            _dbManager.ClearTable<CustomFieldDto>();
        }

        private static ICustomField ReturnCustomFieldStandardWithCurrentType(CustomFieldDto dto)
        {
            // FieldType holds the JSON written by CustomFieldDto's constructor, so it is
            // deserialized back to the enum before the switch. A malformed value makes this throw,
            // and the calling methods catch that.
            var fieldType = JsonConvert.DeserializeObject<CustomFieldType>(dto.FieldType);
            
            switch (fieldType)
            {
                case CustomFieldType.Autonumber:
                    return new CustomFieldAutonumberStandard(dto);
                case CustomFieldType.Boolean:
                    return new CustomFieldBooleanStandard(dto);
                case CustomFieldType.DateTime:
                    return new CustomFieldDateTimeStandard(dto);
                case CustomFieldType.Array:
                    return new CustomFieldArrayStandard(dto);
                // Linkcount and File have no class of their own here and use the generic
                // CustomFieldStandard.
                case CustomFieldType.Linkcount:
                    return new CustomFieldStandard(dto);
                case CustomFieldType.Float:
                    return new CustomFieldFloatStandard(dto);
                case CustomFieldType.Integer:
                    return new CustomFieldIntegerStandard(dto);
                case CustomFieldType.File:
                    return new CustomFieldStandard(dto);
                case CustomFieldType.Reference:
                    return new CustomFieldReferenceStandard(dto);
                case CustomFieldType.Text:
                    return new CustomFieldTextStandard(dto);
                case CustomFieldType.ReferenceToList:
                    return new CustomFieldReferenceToListStandard(dto);
                case CustomFieldType.GeoJson:
                    return new CustomFieldGeoJsonStandard(dto);
                case CustomFieldType.Signature:
                    return new CustomFieldSignatureStandard(dto);
                case CustomFieldType.ConnectorGraph:
                    return new CustomFieldConnectorGraphStandard(dto);
                case CustomFieldType.GlobalReference:
                    return new CustomFieldGlobalReferenceStandard(dto);
            }
         
            // Any enum value without a case also falls back to the generic field class.
            return new CustomFieldStandard(dto);
        }

    }
}
