/*
 * Turns a list of ICondition filters and sort orders into a SQLite query that selects ids from the
 * per-CoId table dyn_params_{coId}. BuildFrom adds a WHERE clause assembled by BuildSubQueryFor,
 * which recurses into conjunction and disjunction groups, and then an ORDER BY clause from the
 * OrderCondition entries. Leaf conditions become SQL in GetConditionSqlFor, comparing against the
 * alias column with a "_typed" suffix.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Globals.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Utils;

using Dao.Conditions;

public static class QueryRequestsBuilder
{
    private const char OneQuote = '\'';

    public static string BuildFrom(int coId, IList<ICondition> conditions)
    {
        // Example: coId 12 gives SELECT id FROM [dyn_params_12]; the brackets quote the table name
        // for SQLite.
        var  result = $"SELECT id FROM [dyn_params_{coId}]";
        // WHERE is added only when at least one condition yields SQL under IsValid's rules; order
        // conditions and empty groups don't count.
        if (conditions.Any(IsValid))
        {
            result += " WHERE ";
        }
        result += BuildSubQueryFor(conditions, true);
        if (conditions.Any(x => x is OrderCondition))
        {
            result += " ORDER BY ";
            // Each order term is the alias, then " + 0" for numeric columns so SQLite compares
            // numbers instead of text, then COLLATE NOCASE and the direction. For example, alias
            // f3, numeric and descending gives "f3 + 0 COLLATE NOCASE DESC, ".
            result = conditions.OfType<OrderCondition>().Aggregate(result, (current, condition) => current +
                                                                                                    (condition.Alias + (condition.IsNumber ? " + 0" : string.Empty) + " COLLATE NOCASE " +
                                                                                                     (condition.Asc ? "ASC" : "DESC") + ", "));
            // Drops the trailing ", " and ends the query with a semicolon, which only queries with
            // an ORDER BY get.
            result = result.Remove(result.Length - ", ".Length, ", ".Length) + ";";
        }
        return result;
    }

    /// <summary>
    /// Mirrors what BuildSubQueryFor emits: operand and range conditions always, groups only when
    /// non-empty.
    /// </summary>
    private static bool IsValid(ICondition x)
    {
        if (x is OperandCondition || x is RangeCondition)
            return true;
        if (x is DisjunctionCondition disjunctionCondition && !disjunctionCondition.IsEmpty)
            return true;
        if (x is ConjunctionCondition conjunctionCondition && !conjunctionCondition.IsEmpty)
            return true;
        return false;
    }

    /// <summary>
    /// Builds parenthesized terms joined by AND when conjunction is true and by OR otherwise. It
    /// recurses with true for conjunction groups and false for disjunction groups.
    /// </summary>
    private static string BuildSubQueryFor(IList<ICondition> conditions, bool conjunction)
    {
        string result = string.Empty;
        string operand = conjunction ? " AND " : " OR ";
        foreach (ICondition condition in conditions)
        {
            switch (condition)
            {
                case ConjunctionCondition conjunctionCondition:
                    {
                        if (conjunctionCondition.IsEmpty)
                            continue;
                        // Wrapping each term in parentheses keeps an inner OR, such as the one
                        // from NOTLIKE, from binding to the outer AND.
                        result += "(" + BuildSubQueryFor(conjunctionCondition.Conditions, true) + ")" + operand;
                        continue;
                    }
                case DisjunctionCondition disjunctionCondition:
                    {
                        if (disjunctionCondition.IsEmpty)
                            continue;
                        result += "(" + BuildSubQueryFor(disjunctionCondition.Conditions, false) + ")" + operand;
                        continue;
                    }
                // Order conditions belong to the ORDER BY clause and are skipped here.
                case OrderCondition:
                    continue;
                case RangeCondition rangeCondition:
                    {
                        result += "(" + CreateConditionSql(rangeCondition) + ")" + operand;
                        continue;
                    }
            }
            if (!(condition is OperandCondition operandCondition))
                continue;
            result += "(" + CreateConditionSql(operandCondition) + ")" + operand;
        }
        // Each term ends with the operator, so the last one is cut off: "(a) AND (b) AND " becomes
        // "(a) AND (b)". A list whose conditions are all skipped stays empty.
        if (result.Contains(operand))
        {
            result = result.Remove(result.Length - operand.Length, operand.Length);
        }
        return result;
    }

    /// <summary>
    /// Range conditions become an id list; for example, ids 4 and 7 give "id IN (4,7)".
    /// </summary>
    private static string CreateConditionSql(ICondition condition)
    {
        return condition switch
        {
            RangeCondition rangeCondition => "id IN (" + string.Join(",", rangeCondition.Ids) + ")",
            OperandCondition c => GetConditionSqlFor(c),
            ConjunctionCondition conjunctionCondition => string.Join(" AND ",
                conjunctionCondition.Conditions.Select(CreateConditionSql)),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Values are matched against the alias column with the "_typed" suffix. The text operators
    /// join several values with OR, except NOTLIKE, which joins them with AND.
    /// </summary>
    private static string GetConditionSqlFor(OperandCondition condition)
    {
        string str = "";
        List<string> list;
        switch (condition.Operand)
        {
            case "LIKE":
                // Each value is stripped of outer single quotes and passed through SqliteQuotes,
                // then matched as a substring. The terms are joined with OR.
                return string.Join(
                    " OR ",
                    condition.Values.Select((value) => $"{condition.Alias}_typed LIKE '%{value.Trim('\'').SqliteQuotes()}%'"));
            case "NOTLIKE":
                return string.Join(
                           " AND ",
                           condition.Values.Select((value) => $"{condition.Alias}_typed NOT LIKE '%{value.Trim('\'').SqliteQuotes()}%'"))
                       + (condition.Values.Count > 0 ? $" OR {condition.Alias}_typed is NULL" : string.Empty);
            case "STARTSWITH":
                return string.Join(
                    " OR ",
                    condition.Values.Select((value) => $"{condition.Alias}_typed LIKE '{value.Trim('\'').SqliteQuotes()}%'"));
            case "ENDSWITH":
                return string.Join(
                    " OR ",
                    condition.Values.Select((value) => $"{condition.Alias}_typed LIKE '%{value.Trim('\'').SqliteQuotes()}'"));
            case ">=":
            case "<=":
            case "!=":
            case "IN":
            case "NOTIN":
            case "<":
            case "=":
            case ">":
                str = condition.Alias + "_typed";
                // With more than one value the list form is used, otherwise the single form. "="
                // with value 5 gives "f_typed IS 5", and with 5 and 6 it gives "f_typed IN (5,
                // 6)".
                str += condition.Values.Count > 1
                    ? " " + GetSqlOperandForMultiple(condition.Operand) + " ("
                    : " " + GetSqlOperandForSingle(condition.Operand) + " ";
                // With no values the literal NULL is compared, so "=" gives "f_typed IS NULL".
                str += condition.Values.Count > 0 ? string.Join(", ", condition.Values.Select(FormatComparisonValue)) : "NULL";
                str += condition.Values.Count > 1 ? ")" : string.Empty;
                // NOT IN and != are not true against a NULL column, so NULL rows are added back
                // explicitly.
                str += IsNotOperand(condition.Operand) && condition.Values.Count > 0
                    ? $" OR {condition.Alias}_typed is NULL"
                    : "";
                return str;
            // "@~" matches if any value occurs as a substring, while "@>" requires all of them.
            // With no values each gives an empty condition, as LIKE does.
            case "@~":
                str = "";
                foreach (var value in condition.Values)
                {
                    str = $"{str}{condition.Alias}_typed LIKE '%{value?.Trim('\'').SqliteQuotes()}%'";
                    str += " OR ";
                }

                // Each value is followed by " OR ", and those four characters are cut from the end
                // after the loop.
                return condition.Values.Count > 0 ? str.Substring(0, str.Length - 4) : str;
            case "@>":
                str = "";
                foreach (string value in condition.Values)
                {
                    str = $"{str}{condition.Alias}_typed LIKE '%{value?.Trim('\'').SqliteQuotes()}%'";
                    str += " AND ";
                }

                // Same pattern with " AND ", which is five characters long.
                return condition.Values.Count > 0 ? str.Substring(0, str.Length - 5) : str;
            case "!@>":
                str = "";
                foreach (string value in condition.Values)
                {
                    str = $"{str} {condition.Alias}_typed NOT LIKE '%{value?.Trim('\'')
                                                                                 .SqliteQuotes()}%'";

                    str += " AND ";
                }
                // Each term here starts with a space. After the trailing " AND " is cut, the NULL
                // clause is appended directly.
                str = condition.Values.Count > 0 ? str.Substring(0, str.Length - 5) : str;
                if (condition.Values.Count > 0)
                    str += $"OR {condition.Alias}_typed is NULL";

                return str;
            case "<@":
                str = "";
                // Each subset from GetCombinations and each ordering from GetPermutations becomes
                // a comma-joined quoted string, and the column must equal one of them.
                list = condition.Values.GetCombinations()
                                .SelectMany((subset) => subset.GetPermutations())
                                .Select((p) => "'" + string.Join(",", p).SqliteQuotes() + "'")
                                .ToList();
                str += $"{condition.Alias}_typed IN ({string.Join(",", list)})";
                return str;
            case "!<@":
                str = "";
                list = condition.Values.GetCombinations()
                                .SelectMany((subset) => subset.GetPermutations())
                                .Select((p) => "'" + string.Join(",", p).SqliteQuotes() + "'")
                                .ToList();
                // Negated form of <@, with NULL columns added back when there are values.
                str += $"{condition.Alias}_typed NOT IN ({string.Join(",", list)})";
                if (condition.Values.Count > 0)
                    str += $" OR {condition.Alias}_typed is NULL";
                return str;
            default:
                return "";
        }
    }

    /// <summary>
    /// List forms: "=" becomes IN, and "NOTIN" and "!=" become NOT IN. Other operators pass through
    /// unchanged.
    /// </summary>
    private static string GetSqlOperandForMultiple(string operand) =>
        operand switch
        {
            "=" => "IN",
            "!=" => "NOT IN",
            "NOTIN" => "NOT IN",
            _ => operand
        };

    /// <summary>
    /// Single-value forms: "=" becomes IS and "!=" becomes IS NOT, which treat NULL as a comparable
    /// value. "NOTIN" with one value becomes plain != and "IN" becomes plain =.
    /// </summary>
    private static string GetSqlOperandForSingle(string operand) =>
        operand switch
        {
            "=" => "IS",
            "!=" => "IS NOT",
            "NOTIN" => "!=",
            "IN" => "=",
            _ => operand,
        };

    private static bool IsNotOperand(string operand) =>
        operand.Equals("NOTIN") || operand.Equals("!=");

    /// <summary>
    /// A null value, or NULL in any case, becomes the NULL keyword. Numbers parsed with the
    /// invariant culture stay unquoted (" 1e3 " becomes "1e3"). Anything else is stripped of outer
    /// single quotes, passed through SqliteQuotes and wrapped in quotes.
    /// </summary>
    private static string FormatComparisonValue(string value)
    {
        if (value == null || value.Trim().Equals("NULL", StringComparison.OrdinalIgnoreCase))
            return "NULL";
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            return value.Trim();
        return OneQuote + value.Trim(OneQuote).SqliteQuotes() + OneQuote;
    }
}
