/*
 * Keeps each custom object's dynamic parameters in two tables of its own. `map_dyn_params_{coId}`
 * maps a field id to its alias, type description and column name, and `dyn_params_{coId}` holds
 * one row per instance with four columns per field: raw, `_old`, `_default` and `_typed`.
 * CreateOrUpdateDynParamsTables builds or extends both tables and stores a structure row with a
 * fields hash, so an unchanged field set is skipped. Insert and GetList read the map table to turn
 * field ids or aliases into column names. ClearTables and DeleteInstance extend the base cleanup
 * to these tables.
 */
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Utils;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.SqLiteNet;

public class CustomInstanceDaoSeparateTables(IDbManager dbManager)
    : CustomInstanceDaoStandard(dbManager), ICustomInstanceDynParamsDao
{
    public override void ClearTables()
    {
        base.ClearTables();
        // Each structure row's Id names one pair of per-object tables; the structure table itself
        // is cleared last because its ids are needed to find them.
        foreach (var customObjStructureDto in _dbManager.GetList<CustomDynParamsStructureDto>())
        {
            _dbManager.ClearTable($"[dyn_params_{customObjStructureDto.Id}]");
            _dbManager.ClearTable($"[map_dyn_params_{customObjStructureDto.Id}]");
        }

        _dbManager.ClearTable<CustomDynParamsStructureDto>();
    }

    public override void Insert(int
        coId, CustomInstance instance, long timeOfLastSync)
    {
        // The base record is written first; then one `dyn_params` row is built from `id` plus four
        // values for each parameter that has a mapping.
        base.Insert(coId, instance, timeOfLastSync);

        var columnNames = new List<string>
        {
            "id"
        };
        var values = new List<object?>
        {
            instance?.Id
        };

        foreach (var dynParam in instance?.DynamicParams ?? new List<CustomDynamicParam>())
        {
            var resultDynParamsMap =
                _dbManager.Get($"[map_dyn_params_{coId}]", dynParam.Id, false);
            // Row 0 of the result is treated as a header, so fewer than two rows means this
            // parameter id has no mapping row and it is left out of the insert.
            if (resultDynParamsMap?.Count is null or < 2)
                continue;

            // Map rows are ordered id, alias, type, column_name, so the last cell is the column
            // name.
            var dynParamsColumn = resultDynParamsMap[1].LastOrDefault();
            if (dynParamsColumn is null || string.IsNullOrEmpty(dynParamsColumn.ToString()))
                continue;
            columnNames.Add($"{dynParamsColumn}");
            columnNames.Add($"{dynParamsColumn}_old");
            columnNames.Add($"{dynParamsColumn}_default");
            columnNames.Add($"{dynParamsColumn}_typed");
            // A non-empty DefaultValues list wins over the single DefaultValue; either is stored
            // as compact JSON, and with neither the `_default` value becomes "".
            var defaultValues = dynParam.DefaultValues?.Count > 0
                ? JsonConvert.SerializeObject(dynParam
                    .DefaultValues, Formatting.None)
                : dynParam.DefaultValue is null
                    ? null
                    : JsonConvert.SerializeObject(dynParam.DefaultValue, Formatting.None);
            values.Add(dynParam.Value?.Replace("'", "''") ?? "");
            values.Add(dynParam.OldValue?.Replace("'", "''") ?? "");
            values.Add(defaultValues?.Replace("'", "''") ?? "");
            // Index 2 holds the type description written by CreateOrUpdateDynParamsTables, turned
            // back into the enum; a shorter row falls back to String.
            var fieldType = resultDynParamsMap[1].Length >= 4
                ? EnumExtension.GetValueFromDescription<CustomFieldType>($"{resultDynParamsMap[1][2]}")
                : CustomFieldType.String;
            values.Add(GetTypedValue(dynParam, fieldType));
        }

        _dbManager.Insert($"[dyn_params_{coId}]", columnNames, values, true);
    }

    /// <summary>
    /// A structure row exists only after CreateDynParamsTable has run for this coId.
    /// </summary>
    public override bool CanSaveRecordsFor(int coId) => _dbManager.Get<CustomDynParamsStructureDto>(coId) is not null;

    public override IList<int> GetList(int coId, IList<ICondition> conditions)
    {
        // Aliases are swapped for real column names before the SQL is built, since the data table
        // uses generated names.
        var conds = FillColumnNames(coId, conditions);
        var sql =
            QueryRequestsBuilder
                .BuildFrom(coId, conds);
        var ids = _dbManager.Query(sql);
        // The first result row is skipped as a header, empty rows are dropped, and the first cell
        // of each remaining row becomes an instance id; a result with no data rows gives an empty
        // list.
        return ids is not null && ids.Count > 1
            ? ids.Skip(1).Where(x => x.Length > 0).Select(y => y[0].ToString().ToNumeric()).ToList()
            : new List<int>();
    }

    public override void DeleteInstance(int coId, int ciId)
    {
        base.DeleteInstance(coId, ciId);
        // The instance id is also the primary key of its `dyn_params` row.
        _dbManager.Remove($"[dyn_params_{coId}]", ciId, true);
    }

    public void CreateOrUpdateDynParamsTables(int coId, IList<ICustomField> fields, string hash)
    {
        var structureDto = _dbManager.Get<CustomDynParamsStructureDto>(coId);
        // The same hash means the field set is unchanged, so no table or mapping is touched.
        if (structureDto is not null && Equals(structureDto.FieldsHash, hash)) return;

        var mapTableName = $"[map_dyn_params_{coId}]";
        _dbManager.CreateTable(mapTableName, "(id INTEGER PRIMARY KEY UNIQUE, alias VARCHAR UNIQUE, type VARCHAR, " +
                                             "column_name VARCHAR UNIQUE)", false);

        // Without a structure row no mapping is read, so every field is treated as new.
        var mapColumns = GetFieldsFromMappingTable(coId, structureDto is not null);

        var columns = new List<Tuple<string, CustomFieldType>>();
        var newColumns = new List<Tuple<string, CustomFieldType>>();
        foreach (var field in fields)
        {
            // The id is cast to long because that is how the stored id compares equal to the map
            // row's first cell.
            var usedDynParamListFromMapTable = mapColumns.Count != 0
                ? mapColumns.FirstOrDefault(x => Equals(x[0], (long)field.Id)) ?? []
                : [];
            // An existing column name is reused; a new one is the alias's first two characters
            // (padded with '_') plus the field id, e.g. alias "x", id 7 gives "x_7" and alias
            // "color", id 12 gives "co12".
            var fieldName = usedDynParamListFromMapTable.Length != 0
                ? $"{usedDynParamListFromMapTable.LastOrDefault()}"
                : $"{field.Alias.PadRight(2, '_')[..2]}{field.Id}";
            var newCol = new Tuple<string, CustomFieldType>(fieldName, field.FieldType);
            if (usedDynParamListFromMapTable.Length == 0)
            {
                newColumns.Add(newCol);
                _dbManager.Insert(mapTableName, ["id", "alias", "type", "column_name"],
                    [field.Id, field.Alias, field.FieldType.GetDescription(), newCol.Item1], false);
            }
            else if (!Equals(usedDynParamListFromMapTable[1], field.Alias))
            {
                // The column name stays fixed when a field is renamed; only the alias is
                // rewritten, with quotes doubled.
                _dbManager.Query($"update {mapTableName} set alias = '{field.Alias.Replace("'", "''")}' " +
                                 $"where id = {field.Id}");
            }

            // Matched rows are taken out, so whatever remains in mapColumns after the loop belongs
            // to fields no longer passed in.
            if (usedDynParamListFromMapTable.Length != 0)
                mapColumns.Remove(usedDynParamListFromMapTable);

            // columns keeps every field in input order and becomes the stored structure JSON.
            columns.Add(newCol);
        }

        if (structureDto is null)
        {
            // A first-time build creates the whole data table and the structure row at once, so
            // the alter path below is not needed.
            CreateDynParamsTable(coId, hash, columns);
            return;
        }

        AddDynParamsColumns(coId, newColumns);
        // Only the map rows of dropped fields are removed; their data-table columns are left in
        // place.
        RemoveUnusedDynParams(coId, mapColumns);

        _dbManager.Query($"update dyn_param_structure " +
                         $"set structure = '{JsonConvert.SerializeObject(columns.Select(x => x.Item1), Formatting.None)}', " +
                         $"fields_hash = '{hash}' " +
                         $"where id = {coId}");
    }

    private IList<ICondition> FillColumnNames(int coId, IList<ICondition> conditions)
    {
        var list = new List<ICondition>();
        foreach (var condition in conditions)
        {
            // Conjunctions and disjunctions are rebuilt with their children translated
            // recursively, keeping the tree shape.
            if (condition is ConjunctionCondition conj)
            {
                list.Add(new ConjunctionCondition
                {
                    Conditions = FillColumnNames(coId, conj.Conditions)
                });
                continue;
            }

            if (condition is DisjunctionCondition disj)
            {
                list.Add(new DisjunctionCondition
                {
                    Conditions = FillColumnNames(coId, disj.Conditions)
                });
                continue;
            }

            var result = _dbManager.Query(
                $"SELECT column_name FROM [map_dyn_params_{coId}] WHERE alias IS '{condition.Alias?.Replace("'", "''")}'");
            // A leaf whose alias has no mapping row is dropped from the list.
            if (result is null || result.Count < 2)
                continue;
            var fieldName = (string)result[1][0];
            // Only Operand, Order and Range leaves are copied with the column name; a mapped leaf
            // of any other type is dropped. Null operand values become "".
            if (condition is OperandCondition oper)
            {
                list.Add(new OperandCondition
                {
                    Alias = fieldName,
                    Operand = oper.Operand,
                    Values = oper.Values.Select(x => x ?? "").ToList()
                });
                continue;
            }

            if (condition is OrderCondition order)
            {
                list.Add(new OrderCondition
                {
                    Alias = fieldName,
                    Asc = order.Asc,
                    IsNumber = order.IsNumber
                });
                continue;
            }

            if (condition is RangeCondition range)
            {
                list.Add(new RangeCondition
                {
                    Alias = fieldName,
                    Ids = range.Ids
                });
            }
        }

        return list;
    }

    private IList<object[]> GetFieldsFromMappingTable(int coId, bool mappingAlreadyBeen)
    {
        // Rows are read only when a mapping is known to exist; otherwise an empty list is used.
        var mapColumns = mappingAlreadyBeen
            ? _dbManager.GetList($"[map_dyn_params_{coId}]", false) ?? new List<object[]>()
            : new List<object[]>();

        return SkipTableHeaderIfNeed(mapColumns);
    }

    private static IList<object[]> SkipTableHeaderIfNeed(IList<object[]> mapColumns)
    {
        // The first row is the header and is skipped; an empty list is returned unchanged.
        return mapColumns.Count > 0 ? mapColumns.Skip(1).ToList() : mapColumns;
    }

    private void CreateDynParamsTable(
        int coId, string hash, IList<Tuple<string, CustomFieldType>> columns)
    {
        // E.g. one Float column "co12" gives "(id INTEGER PRIMARY KEY UNIQUE, co12 TEXT, co12_old
        // TEXT, co12_default TEXT, co12_typed DOUBLE".
        var createDynTableSql = columns.Aggregate("(id INTEGER PRIMARY KEY UNIQUE",
            (current, column) =>
                current + $", {column.Item1} TEXT, {column.Item1}_old TEXT, {column.Item1}_default TEXT, " +
                $"{column.Item1}_typed {GetSqlType(column.Item2)}");
        createDynTableSql += ')';
        _dbManager.CreateTable($"[dyn_params_{coId}]", createDynTableSql, true);
        // The structure row stores the coId, the JSON array of column names and the hash that the
        // next call compares.
        _dbManager.Insert(
            new CustomDynParamsStructureDto(coId, $"{coId}",
                JsonConvert.SerializeObject(columns.Select(x => x.Item1), Formatting.None),
                hash));
    }

    private string GetSqlType(CustomFieldType fieldType)
    {
        // Only the `_typed` column gets a native type; every type not listed here is stored as
        // TEXT.
        return fieldType switch
        {
            CustomFieldType.DateTime => "BIGINT",
            CustomFieldType.Float => "DOUBLE",
            CustomFieldType.DateTimeNative => "BIGINT",
            CustomFieldType.Reference => "INT",
            CustomFieldType.Boolean => "BOOLEAN",
            _ => "TEXT"
        };
    }

    private object? GetTypedValue(CustomDynamicParam dynParam, CustomFieldType fieldType)
    {
        // Scalar types with an empty value fall through to default, which stores the escaped raw
        // string or "" for null.
        switch (fieldType)
        {
            case CustomFieldType.Boolean:
                if (string.IsNullOrEmpty(dynParam.Value)) goto default;
                return dynParam.Value.ToBoolean();
            case CustomFieldType.DateTime:
                if (string.IsNullOrEmpty(dynParam.Value)) goto default;
                return dynParam.Value.ToDateTime().Ticks;
            case CustomFieldType.Float:
                if (string.IsNullOrEmpty(dynParam.Value)) goto default;
                return dynParam.Value.ToDouble();
            case CustomFieldType.DateTimeNative:
                if (string.IsNullOrEmpty(dynParam.Value)) goto default;
                return dynParam.Value.ToNumeric();
            case CustomFieldType.Reference:
                if (!string.IsNullOrEmpty(dynParam.Value)) return dynParam.Value.ToNumeric();
                // An empty reference uses the default's Id, or null when there is no default.
                return dynParam.DefaultValue?.Id;
            case CustomFieldType.References:
                // Reference lists are stored as comma-joined ids, from the value or else from
                // DefaultValues.
                if (!string.IsNullOrEmpty(dynParam.Value)) return string.Join(",", dynParam.Value.ToNumericArray());
                return (dynParam.DefaultValues?.Count ?? 0) > 0
                    ? string.Join(",", dynParam.DefaultValues!.Select(x => x.Id))
                    : null;
            case CustomFieldType.GlobalReference:
                if (!string.IsNullOrEmpty(dynParam.Value)) return dynParam.Value;
                return dynParam.DefaultValue is null
                    ? null
                    : JsonConvert.SerializeObject(
                        new GlobalReferenceValue(dynParam.DefaultValue.CoId, dynParam.DefaultValue.Id),
                        Formatting.None);
            case CustomFieldType.List:
                // A JSON string array is flattened, e.g. ["a","b"] becomes "a,b"; anything else is
                // stored as the raw string.
                if (!IsSerializedArray(dynParam.Value)) goto default;
                var arrayOfDesc = JsonConvert.DeserializeObject<string[]>(
                    dynParam.Value?.Replace("'", "''") ?? "") ?? Array.Empty<string>();
                return string.Join(",", arrayOfDesc);
            default:
                return dynParam.Value?.Replace("'", "''") ?? "";
        }
    }

    private bool IsSerializedArray(string? value)
    {
        // "[]" fails the length check, so an empty array goes to the default branch and is stored
        // as is.
        return !string.IsNullOrEmpty(value) && value.StartsWith('[') && value.EndsWith(']') && value.Length > 2;
    }

    private void AddDynParamsColumns(int coId, IList<Tuple<string, CustomFieldType>> newColumns)
    {
        // Each new field gets the same four columns, with the same types, that
        // CreateDynParamsTable creates.
        foreach (var column in newColumns)
        {
            var alterTableSqlBase = $"ALTER TABLE [dyn_params_{coId}] ADD {column.Item1}";
            _dbManager.Query($"{alterTableSqlBase} TEXT");
            _dbManager.Query($"{alterTableSqlBase}_old TEXT");
            _dbManager.Query($"{alterTableSqlBase}_default TEXT");
            _dbManager.Query($"{alterTableSqlBase}_typed {GetSqlType(column.Item2)}");
        }
    }

    private void RemoveUnusedDynParams(int coId, IList<object[]> mapColumns)
    {
        foreach (var col in mapColumns)
        {
            // The first cell is the mapped field id, read as long and narrowed to int for Remove.
            var notNeededDynParamId = (long)col[0];
            _dbManager.Remove($"[map_dyn_params_{coId}]", (int)notNeededDynParamId, false);
        }
    }
}
