/*
 * Stores CustomObject values in CustomObjectsTable through IDbManager, converting to
 * CustomObjectDto on the way in and to CustomObjectStandard on the way out. Rows are matched by
 * the object's Id column rather than the auto-increment PrKey, so Insert acts as an upsert keyed
 * on Id. Insert and the reads catch any exception and log it, returning nothing, null, or an empty
 * or partial list. ClearTable, Remove and UpdateStatus let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao
{
    public class CustomObjectDaoSqLiteNet : ICustomObjectDao
    {
        private const string TableName = "CustomObjectsTable";

        /// <summary>
        /// SQLite's IS compares like = but also treats two NULLs as equal, so a null alias matches
        /// rows whose Alias is NULL.
        /// </summary>
        private const string SqlRequestForCustomObjectsByAlias =
            $"SELECT * FROM {TableName} WHERE Alias IS ?";

        private const string SqlRequestForDeleteCustomObjectByCoId =
            $"DELETE FROM {TableName} WHERE Id IS ?";

        private const string SqlRequestForCustomObjectById =
            $"SELECT * FROM {TableName} WHERE Id IS ?";

        private const string SqlRequestForChangeStatus =
            $"UPDATE {TableName} SET Status = ? WHERE Id IS ?";

        private const string SqlRequestForChangeValues =
            $"UPDATE {TableName} SET Status = ? WHERE Id IS ?";

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectDaoSqLiteNet>();

        private readonly IDbManager _dbManager;

        public CustomObjectDaoSqLiteNet(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        public void Insert(CustomObject data)
        {
            if (data == null)
            {
                return;
            }

            try
            {
                // Looks up an existing row with the same Id; Update then copies the new values
                // onto that DTO without touching its PrKey, so the updated object keeps the
                // existing row's primary key.
                IList<CustomObjectDto> customObjectTable =
                    _dbManager.Query<CustomObjectDto>(SqlRequestForCustomObjectById, data.Id);
                CustomObjectDto customObjectDto = customObjectTable?.FirstOrDefault();
                if (customObjectDto != null)
                {
                    customObjectDto.Update(data);
                    _dbManager.Update(customObjectDto);
                }
                else
                {
                    _dbManager.Insert(new CustomObjectDto(data));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Insert throws {ex.Message} {ex.StackTrace}", ex);
            }
        }

        public CustomObject Get(int id)
        {
            try
            {
                IList<CustomObjectDto> objs = _dbManager.Query<CustomObjectDto>(SqlRequestForCustomObjectById, id);
                // Id is not a unique column, so several rows may match; only the first one
                // returned is converted.
                return objs.Count == 0 ? null : new CustomObjectStandard(objs[0]);
            }
            catch (Exception ex)
            {
                Logger.Error($"Get model with id = {id} throws {ex.Message} {ex.StackTrace}", ex);
                return null;
            }
        }

        public CustomObject Get(string alias)
        {
            try
            {
                IList<CustomObjectDto> objs =
                    _dbManager.Query<CustomObjectDto>(SqlRequestForCustomObjectsByAlias, alias);
                return objs.Count == 0 ? null : new CustomObjectStandard(objs[0]);
            }
            catch (Exception ex)
            {
                Logger.Error($"Get model with alias = {alias} throws {ex.Message} {ex.StackTrace}", ex);
                return null;
            }
        }

        public IList<CustomObject> GetList()
        {
            IList<CustomObject> objs = new List<CustomObject>();

            try
            {
                // If a failure happens part way through, the objects already converted stay in the
                // list, and that partial list is returned.
                foreach (CustomObjectDto objectDto in _dbManager.GetList<CustomObjectDto>())
                {
                    objs.Add(new CustomObjectStandard(objectDto));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Get list throws {ex.Message} {ex.StackTrace}", ex);
            }

            return objs;
        }

        public void ClearTable()
        {
            Logger.Debug("Clear objects table");
            _dbManager.ClearTable<CustomObjectDto>();
        }

        public void Remove(int id)
        {
            Logger.Debug($"Remove object with id = {id}");
            // The DELETE runs through Query, and its result list is ignored.
            _dbManager.Query<CustomObjectDto>(SqlRequestForDeleteCustomObjectByCoId, id);
        }

        public void UpdateStatus(int id, CustomObjectStatuses status)
        {
            // Serialized the same way as in CustomObjectDto.Update, so CustomObjectStandard can
            // parse the value back. The JSON binds to the first placeholder and the id to the
            // second.
            string statusJson = JsonConvert.SerializeObject(status);
            _dbManager.Query<CustomObjectDto>(SqlRequestForChangeValues, statusJson, id);
        }
    }
}
