/*
 * Converts search arguments (dictionaries from field alias to value) into condition objects for
 * custom instances. BuildDisjunctionCondition wraps one ConjunctionCondition per dictionary inside
 * a DisjunctionCondition, and each conjunction holds what BuildConditions yields for that
 * dictionary's keys. For each key, the value's runtime type picks the operand and how values are
 * rendered as strings. Field metadata from the cache for the given coId decides Date quoting and
 * LIKE for grids and multiselect enums. For enum text operators, option labels (translated through
 * a localization JSON where available) are matched, and the option ids replace the typed text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Factories;

public class CustomInstanceConditionFactoryStandard : ICustomInstanceConditionFactory
{
    /// <summary>
    /// Looked up by coId once for every key other than "id"; the matching field may be absent.
    /// </summary>
    private readonly ICacheLogic _fieldsCache;
    private readonly IL10NProvider _l10NProvider;
    
    public CustomInstanceConditionFactoryStandard(ICacheLogic fieldsCache, IL10NProvider l10NProvider)
    {
        _fieldsCache = fieldsCache;
        _l10NProvider = l10NProvider;
    }

    /// <summary>
    /// Each dictionary becomes one conjunction, so an empty outer list yields a disjunction with no
    /// conditions.
    /// </summary>
    public ICondition BuildDisjunctionCondition(int coId, IList<IDictionary<string, object>> searchArgs)
    {
        return new DisjunctionCondition
        {
            Conditions = searchArgs.Select(x => BuildConjunctionCondition(coId, x)).ToList()
        };
    }

    private ICondition BuildConjunctionCondition(int coId, IDictionary<string, object> searchArgs)
    {
        var conditions = BuildConditions(coId, searchArgs);
        return CreateConjunctionCondition(conditions);
    }
    
    public IList<ICondition> BuildConditions(int coId, IDictionary<string, object> searchArgs)
    {
        var conditions = new List<ICondition>();
        foreach (var key in searchArgs.Keys)
        {
            if (!searchArgs.TryGetValue(key, out var value)) continue;
            // The "id" key skips the field lookup and becomes a RangeCondition; array elements and
            // scalars are both passed through their string form to ToNumeric with 0 as the
            // default.
            if (key.Equals("id"))
            {
                conditions.Add(new RangeCondition
                {
                    Alias = key, 
                    Ids = value is object[] arr
                        ? arr.Select(x => $"{x}".ToNumeric(0)).ToList()
                        : $"{value}".ToNumeric(0).ToList()
                });
                continue;
            }
            // Null when the alias is not among the cached fields; the branches below treat a null
            // field as having no special type.
            var field = _fieldsCache.GetFieldsBy(coId).FirstOrDefault(x => x.Alias.Equals(key));
            switch (value)
            {
                // Dates are compared as the tick count of their local-time value, in line with
                // GetValue and GetValues.
                case DateTime date:
                    conditions.Add(new OperandCondition
                    {
                        Alias = key, 
                        Operand = "=", 
                        Values = new List<string>{$"{date.ToLocalTime().Ticks}"}
                    });
                    break;
                // "ISNULL" and empty strings produce "=" with no values, and "ISNOTNULL" produces
                // "!=" with no values; any other string is kept as typed and is wrapped in single
                // quotes only for Date fields.
                case string str:
                    conditions.Add(new OperandCondition
                    {
                        Alias = key,
                        Operand = object.Equals(str, "ISNOTNULL") ? "!=" : "=", 
                        Values = string.IsNullOrEmpty(str) || object.Equals(str, "ISNULL") || object.Equals(str, "ISNOTNULL") ? new List<string>() : new List<string>()
                        {
                            field?.FieldType == CustomFieldType.Date ? WrapInQuotes(str) : str
                        }
                    });
                    break;
                // Grid fields and multiselect enum fields get LIKE; every other array, including
                // one for an unknown field, gets "=". Elements are formatted by GetValue, so
                // strings are quoted and dates become ticks.
                case object[] arr:
                    conditions.Add(new OperandCondition
                    {
                        Alias = key,
                        Operand = field is not null && 
                                  (field.FieldType == CustomFieldType.Grid 
                                   || field.FieldType == CustomFieldType.Enum && (field as ICustomFieldArray)?.Multiselect == true) 
                                      ? "LIKE" 
                                      : "=",
                        Values = arr.Select(GetValue).ToList()
                    });
                    break;
                // Booleans are written as the lowercase literals "true" and "false".
                case bool b:
                    conditions.Add(new OperandCondition
                    {
                        Alias = key, 
                        Operand = "=", 
                        Values = new List<string>() {b ? "true" : "false"}
                    });
                    break;
                // A nested dictionary maps operand to value, and each pair adds its own condition
                // under the same alias. For an enum with a text operator, the operand becomes "="
                // and the values become the ids of matching options. Names-subtype fields are read
                // with string-typed options and all others with int-typed options.
                case IDictionary<string, object> dict:
                    foreach (var operand in dict.Keys)
                    {
                        var needUseHumanize = IsNeedUseHumanize(operand, field);
                        var vals = GetValues(dict.TryGetValue(operand, out var v) ? v : null);
                        conditions.Add(new OperandCondition
                        {
                            Alias = key,
                            Operand = needUseHumanize ? "=" : operand ?? "",
                            Values = needUseHumanize ? field is ICustomFieldArray arrayField && arrayField.SubType == CustomFieldArrayType.Names
                                ? GetSelectedOptionsItems<string>(coId, field as ICustomFieldArray, operand, vals)
                                : GetSelectedOptionsItems<int>(coId, field as ICustomFieldArray, operand, vals) : vals
                        });   
                    }
                    break;
                // Any other type is rendered through string interpolation, and null gives a
                // condition with an empty value list.
                default:
                    conditions.Add(new OperandCondition
                    {
                        Alias = key,
                        Operand = "=", 
                        Values = value == null ? new List<string>() : new List<string>()
                        {
                            $"{value}"
                        }
                    });
                    break;
            };
        }

        return conditions;
    }

    public ICondition CreateOrderCondition(string alias, bool asc, bool isNumber)
    {
        return new OrderCondition() {Alias = alias, Asc = asc, IsNumber = isNumber};
    }

    /// <summary>
    /// String values are wrapped in single quotes, and anything else is rendered as plain text.
    /// </summary>
    public ICondition CreateEqualCondition(string alias, object value)
    {
        return new OperandCondition
        {
            Alias = alias,
            Operand = "=",
            Values = new List<string>() {value is string ? $"'{value}'" : $"{value}"}
        };
    }
    
    /// <summary>
    /// The value is stored exactly as passed, with no quoting or conversion.
    /// </summary>
    public ICondition CreateOperandCondition(string alias, string operand, string value)
    {
        return new OperandCondition
        {
            Alias = alias,
            Operand = operand,
            Values = new List<string>() {value}
        };
    }

    private ICondition CreateConjunctionCondition(IList<ICondition> conditions)
    {
        return new ConjunctionCondition
        {
            Conditions = conditions
        };
    }

    /// <summary>
    /// Only enum fields combined with STARTSWITH, ENDSWITH, LIKE or NOTLIKE are translated into
    /// option ids.
    /// </summary>
    private bool IsNeedUseHumanize(string operand, ICustomField customField)
    {
        return customField is not null && customField.FieldType == CustomFieldType.Enum && (
            object.Equals(operand, "STARTSWITH") || object.Equals(operand, "ENDSWITH") ||
            object.Equals(operand, "LIKE") || object.Equals(operand, "NOTLIKE"));
    }

    /// <summary>
    /// For each value, every top-level option is tested and the id of each match is appended, so an
    /// option matching two values appears twice. Cast throws if the options are not of the
    /// requested generic type.
    /// </summary>
    private IList<string> GetSelectedOptionsItems<T>(int coId, ICustomFieldArray? arrayField, string operand, IList<string> values)
    {
        var translatedOptions = GetTranslatedOptions(coId, arrayField?.Id ?? -1);
        List<string> result = new List<string>();
        foreach (string value in values)
        {
            // A missing field or missing options gives an empty list, so no ids are produced.
            var items = (arrayField?.Options?.Cast<CustomFieldArrayItemType<T>>().ToList() ?? new List<CustomFieldArrayItemType<T>>());
            foreach (var item in items)
            {
                var founded = FindSelectedEnumOption<T>(translatedOptions, item, value, operand);
                if (founded is not null)
                {
                    result.Add(founded.Id);    
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The localization string for "fields.{fieldId}.values" is read as a JSON object from option
    /// id to label. A null or empty string gives an empty dictionary, which makes matching fall
    /// back to option names; fieldId is -1 when no field was given.
    /// </summary>
    private Dictionary<string, string> GetTranslatedOptions(int coId, int fieldId)
    {
        var objectValue = _l10NProvider.GetStringFor(coId, $"fields.{fieldId}.values", null);
        if (!string.IsNullOrEmpty(objectValue))
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(objectValue);
        }

        return new Dictionary<string, string>();
    }

    /// <summary>
    /// An option with a Body is a group: its children are searched recursively and the first match
    /// is returned, so each top-level option contributes at most one id per value. Options without
    /// a Body are tested directly.
    /// </summary>
    private CustomFieldArrayItem? FindSelectedEnumOption<T>(IDictionary<string, string>? translatedOptions, CustomFieldArrayItemType<T> item, string value, string operand)
    {
        return item.Body != null 
            ? item.Body.Select(subItem => FindSelectedEnumOption<T>(translatedOptions, subItem, value, operand)).FirstOrDefault(found => found is not null)
            : IsCurrentEnumOptionSuit(translatedOptions, item, value, operand);
    }

    /// <summary>
    /// The label is the translation for the item id if one exists, otherwise the item's Name, and
    /// an empty label never matches. Comparison ignores case through ToLower, and any operand
    /// outside the four cases requires an exact match. For example, the label "Pending" with value
    /// "pen" matches under STARTSWITH and LIKE but fails under NOTLIKE.
    /// </summary>
    private static CustomFieldArrayItem IsCurrentEnumOptionSuit(IDictionary<string, string>? translatedOptions, CustomFieldArrayItem item, string value, string operand)
    {
        var translatedItemName = translatedOptions is not null && translatedOptions.TryGetValue(item.Id, out var outLabel) 
            ? outLabel 
            : item.Name;
        if (string.IsNullOrEmpty((string?) translatedItemName))
        {
            return null;
        }
        
        switch (operand)
        {
            case "STARTSWITH":
                if (!translatedItemName.ToLower().StartsWith(value.ToLower()))
                {
                    return null;
                }
                break;
            case "ENDSWITH":
                if (!translatedItemName.ToLower().EndsWith(value.ToLower()))
                {
                    return null;
                }
                break;
            case "LIKE":
                if (!translatedItemName.ToLower().Contains(value.ToLower()))
                {
                    return null;
                }
                break;
            case "NOTLIKE":
                if (translatedItemName.ToLower().Contains(value.ToLower()))
                {
                    return null;
                }
                break;
            default:
                if (!translatedItemName.ToLower().Equals(value.ToLower()))
                {
                    return null;
                }
                break;
        }

        return item;
    }
    
    /// <summary>
    /// Used for nested-dictionary values: null gives an empty list, an array is formatted element
    /// by element, and a single string is wrapped in single quotes.
    /// </summary>
    private static IList<string> GetValues(object? valuesObj)
    {
        return valuesObj switch
        {
            null => new List<string>(),
            object[] arr => arr.Select(GetValue)?.ToList(),
            DateTime date => new List<string> {$"{date.ToLocalTime().Ticks}"},
            string => new List<string> {$"'{valuesObj}'"},
            _ => new List<string> {$"{valuesObj}"}
        };
    }

    private static string GetValue(object valuesObj)
    {
        return valuesObj switch
        {
            DateTime date => $"{date.ToLocalTime().Ticks}",
            string => $"'{valuesObj}'",
            double dbl => dbl.ToDoubleString(),
            _ => $"{valuesObj}"
        };
    }

    /// <summary>
    /// Adds only the quotes that are missing: "abc'" becomes "'abc'", "'abc'" is left unchanged,
    /// and null or empty input is returned as is.
    /// </summary>
    private static string WrapInQuotes(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        if (!input.StartsWith("'"))
        {
            input = "'" + input;
        }
        
        if (!input.EndsWith("'"))
        {
            input += "'";
        }

        return input;
    }
}
