/*
 * Evaluates a text filter against a record's field values and returns true or false, and can also
 * rewrite a filter by replacing its js: parts with their script results. Calculate normalizes
 * keywords and cuts the filter at the boolean operators ^^, ^| and ^OR. It reduces each clause
 * between them to "true" or "false" through ParseAndCalcExpression, then evaluates that boolean
 * chain by converting it to postfix order and running a stack. Each clause is a field alias, a
 * comparison operator and an optional right side; the left value comes from the field list, and
 * the field's CustomFieldType picks the comparison. Operands marked js: are run as scripts in the
 * supplied IJsEnvironment while clauses are evaluated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Converters;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Services.FilterCalculation;

namespace Zenralix.Implementations.Components.Services.FilterCalculation.Standard
{
    public partial class FilterCalculationServiceDelegateStandard : IFilterCalculationServiceDelegate
    {
        /// <summary>
        /// The three boolean joiners: ^^ is AND, ^| is OR, and ^OR is an OR with lower priority
        /// (see GetPriority), so it separates groups that are each combined first.
        /// </summary>
        protected const string BoolOperationPattern = @"\^OR|\^\^|\^\|";
        /// <summary>
        /// Comparison operators that ParseAndCalcExpression cuts a clause on. Regex alternation
        /// takes the first branch that matches, so longer forms are listed before their prefixes:
        /// NOTLIKE before LIKE, &lt;= before &lt;, ISNOTNULL before ISNULL, NOTIN before IN. The \b
        /// word boundaries keep ON, NOTON, IN and NOTIN from matching inside longer words such as
        /// an alias holding those letters.
        /// </summary>
        protected const string SimpleOperandPattern = @"\bNOTON\b|\bON\b|NOTLIKE|LIKE|!=|<=|>=|<|>|=|\bNOTIN\b|\bIN\b|ENDSWITH|ISNOTNULL|ISNULL|STARTSWITH";

        /// <summary>
        /// Used only by Simplify, to cut a clause that holds js: into its operand and operator
        /// pieces.
        /// </summary>
        private const string OperationsPattern = BoolOperationPattern + SimpleOperandPattern;
        /// <summary>
        /// Greedy, so it spans from the first '[' to the last ']' of the value; GetOperandTokens
        /// only uses it as a yes/no test for a bracketed list.
        /// </summary>
        private const string BracketsPattern = @"\[.*\]";
        private const string AndOperation = "^^";
        private const string OrOperation = "^|";
        private const string BracketsOrOperation = "^OR";
        /// <summary>
        /// Marker GetTokens puts on both sides of every regex match before splitting; a literal
        /// &amp;&amp;&amp; inside a filter is therefore also treated as a cut point.
        /// </summary>
        private const string Mask = @"&&&";
        /// <summary>
        /// Marks an operand whose value comes from running script text. Simplify and
        /// GetOperandValues look for it case-sensitively, while HasKeyWord lowercases the left side
        /// before looking.
        /// </summary>
        private const string JsPrefix = @"js:";
        /// <summary>
        /// Tolerance for Float equality in CalculateNotEqual: doubles closer than this count as
        /// equal, so 0.1 + 0.2 and 0.3 compare equal.
        /// </summary>
        private const double Eps = 0.00001f;
        /// <summary>
        /// Date layout handed to DateTimeFormatConverter when Serialize turns a non-primitive field
        /// value into JSON.
        /// </summary>
        private const string FullDateMaskForVisualValue = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Returns whether the filter holds for the given field values. A null or empty filter
        /// means no restriction and yields true. A clause naming an alias absent from jsFieldData
        /// that is not a keyword throws, and some operators throw for field types they do not
        /// support, so callers can get an exception instead of false.
        /// </summary>
        public bool Calculate(
            string filter, 
            IList<IJsFieldData> jsFieldData, 
            IJsEnvironment js
        )
        {
            if (string.IsNullOrEmpty(filter)) {
                return true; 
            }

            // Keywords must be normalized before cutting because the cut only recognizes ^^, ^|
            // and ^OR; after GetCo2Filter, ' AND ' has become ' ^^ '. For 'a = 1 AND b = 2' the
            // tokens are 'a = 1 ', '^^' and ' b = 2'.
            var tokens = GetTokens(GetCo2Filter(filter), BoolOperationPattern);
            // Every clause is evaluated here, even one whose value cannot change the result, so a
            // failing clause throws whatever the other clauses give.
            var calcTokens = CalculateBoolTokens(tokens, jsFieldData, js);
            var postfix = ConvertToPostfixNotation(calcTokens);
            // ^^ and ^| share one priority and apply left to right; ^OR applies last.
            return CalculatePostfixNotation(postfix);
        }

        /// <summary>
        /// Returns the filter with each js: operand replaced by the text its script produces,
        /// leaving the rest of each clause in place. A filter without js: is returned untouched.
        /// Any other filter comes back with keywords normalized by GetCo2Filter and all braces
        /// removed, even in clauses that hold no script. The scripts run in js during the call.
        /// </summary>
        public string Simplify(
            string filter, 
            IJsEnvironment js
        )
        {
            if(!filter.Contains(JsPrefix))
            {
                return filter;
            }          
            
            // Braces are dropped and the filter is cut at the boolean operators, keeping those
            // operators as tokens so that joining all pieces with no separator rebuilds the
            // expression.
            var tokens = GetTokens(GetCo2Filter(filter).RemoveSubstrings(new[] {"{", "}"}), BoolOperationPattern);
            
            var tokensResult = new List<string>();
            
            foreach(var clause in tokens)
            {
                // Only clauses that mention js: are cut further; the others are copied as they
                // are.
                if(clause.Contains(JsPrefix))
                {
                    // The pieces keep their surrounding spaces, which is why the result is later
                    // joined with an empty separator.
                    var subTokens = GetTokens(clause, OperationsPattern);
                    foreach (var subToken in subTokens)
                    {
                        if(subToken.Contains(JsPrefix))
                        { 
                            var trimmed = subToken.Trim();
                            // One outer pair of parentheses around the operand is dropped before
                            // the script is looked at.
                            if (trimmed.StartsWith("(") && trimmed.EndsWith(")"))
                            {
                                trimmed = trimmed.Substring(1, trimmed.Length - 2);
                            }
                            
                            // A bracketed list, such as js:[..] or [..] holding js:, is run as one
                            // script and its flattened results are written back as a
                            // comma-separated list in brackets; a script giving 1 and 2 is written
                            // back as [1,2].
                            if(trimmed.StartsWith("[") || trimmed.StartsWith("js:["))
                            {
                                if (trimmed.EndsWith("]") || trimmed.EndsWith("];"))
                                {    
                                    trimmed = trimmed.Replace(JsPrefix, string.Empty);
                                    tokensResult.Add(("[" + String.Join(",", ExecuteScript(trimmed, js)) + "]"));
                                    continue;
                                }    
                            }

                            // Any other js: operand is run as a script and its flattened results
                            // are appended with no separator, so a script giving two values yields
                            // them side by side with nothing between. The parentheses dropped
                            // above are not put back.
                            trimmed = trimmed.Replace(JsPrefix, string.Empty).Trim();
                            tokensResult.AddRange(ExecuteScript(trimmed, js));
                        }
                        else
                        {
                            tokensResult.Add(subToken);
                        }
                    }
                    continue;
                }
                
                tokensResult.Add(clause);
            }

            // Pieces are joined back in their original order; a script that gives no value leaves
            // nothing in its place.
            return string.Join("", tokensResult);
        }
        
        /// <summary>
        /// Rewrites multi-word keywords into the single-word forms the operator patterns know, and
        /// AND into ^^. The order matters: IS NOT NULL and IS NULL must be replaced before ' IS '
        /// becomes ' = ', otherwise 'x IS NULL' would turn into 'x = NULL'. Matching is
        /// case-sensitive, so lower-case 'and' or 'is null' are left as written.
        /// </summary>
        private static string GetCo2Filter(string filter)
        {
            return filter
                .Replace("IS NOT NULL", "ISNOTNULL")
                .Replace("IS NULL", "ISNULL")
                .Replace("NOT IN", "NOTIN")
                .Replace("NOT LIKE", "NOTLIKE")
                .Replace(" IS ", " = ")
                .Replace(" AND ", " ^^ ");
        }

        /// <summary>
        /// Cuts origin at every match of pattern and keeps each match as its own token. Each match
        /// is wrapped in Mask, then the text is split on Mask with empty pieces discarded. For 'a
        /// &lt; 5' with the simple operator pattern the result is 'a ', '&lt;', ' 5'. Surrounding
        /// spaces stay in the pieces, and a piece made only of spaces is kept.
        /// </summary>
        protected IList<string> GetTokens(string origin, string pattern)
        {
            var r = new Regex(pattern);
            return r.Replace(origin, $"{Mask}$0{Mask}")
                .Split(new[] {Mask}, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
        }

        /// <summary>
        /// Keeps the boolean operators and replaces every other token by the 'true' or 'false' text
        /// of its evaluated clause, keeping the positions the postfix conversion relies on.
        /// </summary>
        protected IList<string> CalculateBoolTokens(
            IEnumerable<string> tokens, 
            IList<IJsFieldData> jsFieldData, 
            IJsEnvironment js
        )
        {
            var calcTokens = new List<string>();

            foreach (var token in tokens)
            {
                if (IsOperation(token))
                {
                    calcTokens.Add(token);
                }
                else
                {
                    calcTokens.Add(ParseAndCalcExpression(token, jsFieldData, js));
                }
            }
            
            return calcTokens;
        }

        /// <summary>
        /// Shunting-yard conversion without parentheses. An incoming operator first pops every
        /// stacked operator of equal or higher priority, which makes operators of one priority
        /// left-associative. With ^^ and ^| at 2 and ^OR at 1, 'A ^| B ^OR C ^^ D' becomes A B ^| C
        /// D ^^ ^OR, meaning (A or B) or (C and D), while 'A ^| B ^^ C' becomes A B ^| C ^^,
        /// meaning (A or B) and C.
        /// </summary>
        protected IList<string> ConvertToPostfixNotation(IList<string> tokens)
        {
            var stack = new Stack<string>();
            var postfixTokens = new List<string>();
            foreach (var token in tokens)
            {
                if (IsOperation(token))
                {
                    if (stack.Count > 0)
                    {
                        while (stack.Count > 0 && GetPriority(token) <= GetPriority(stack.Peek()))
                        {
                            postfixTokens.Add(stack.Pop());
                        }
                        stack.Push(token);
                    }
                    else
                    {
                        stack.Push(token);
                    }
                }
                else
                {
                    postfixTokens.Add(token);
                }
            }
            // Operators still stacked are emitted last pushed first, so the lowest-priority one
            // ends the output.
            if (stack.Count > 0)
            {
                while (stack.Count > 0)
                {
                    postfixTokens.Add(stack.Pop());
                }
            }
            return postfixTokens;
        }

        /// <summary>
        /// Evaluates postfix tokens with a stack of booleans: operands push their value, operators
        /// pop two and push the result, and the last value left is the answer. An empty token list,
        /// or an operator with fewer than two values beneath it, makes Stack.Pop throw
        /// InvalidOperationException.
        /// </summary>
        protected bool CalculatePostfixNotation(IEnumerable<string> tokens)
        {
            var stack = new Stack<bool>();
            foreach (var token in tokens)
            {
                if (IsOperation(token))
                {
                    // The first Pop is the right operand and the second the left; AND and OR are
                    // symmetric, so the order does not change the result.
                    var b = CalculateOperation(token, stack.Pop(), stack.Pop());
                    stack.Push(b);
                }
                else
                {
                    stack.Push(GetBoolByToken(token));
                }
            }
            return stack.Pop();            
        }

        private bool IsOperation(string op)
        {
            // Exact, case-sensitive match against the three boolean operators; GetTokens yields
            // operator tokens without spaces, so they match here.
            return op.Equals(AndOperation) || op.Equals(OrOperation) || op.Equals(BracketsOrOperation);
        }

        /// <summary>
        /// A higher number binds tighter. Only operator tokens are passed in from
        /// ConvertToPostfixNotation, so the -1 branch is not reached from there.
        /// </summary>
        private int GetPriority(string operation)
        {
            switch (operation)
            {
                case AndOperation:
                case OrOperation:
                    return 2;
                case BracketsOrOperation:
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// ^OR and ^| compute the same OR and differ only in priority.
        /// </summary>
        private bool CalculateOperation(string operation, bool b1, bool b2)
        {
            switch (operation)
            {
                case AndOperation:
                    return b1 && b2;
                case OrOperation:
                case BracketsOrOperation:
                    return b1 || b2;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts '1' or 'true' in any case; every other text, including 'false' and '0', gives
        /// false.
        /// </summary>
        private bool GetBoolByToken(string token)
        {
            return token.Equals("1") || token.ToLower().Equals("true");
        }

        /// <summary>
        /// Evaluates one clause such as 'age &gt;= 18' and returns 'true' or 'false'. The clause is
        /// cut at every comparison operator: piece 0 is the field alias, piece 1 the operator and
        /// piece 2, when present, the right side. Any further pieces, such as those from a second
        /// operator in the same clause, are ignored.
        /// </summary>
        private string ParseAndCalcExpression(
            string token, 
            IList<IJsFieldData> jsFieldData,
            IJsEnvironment js
        )
        {
            var tokens = GetTokens(token.RemoveSubstrings(new[] {"{", "}"}), SimpleOperandPattern);

            // A clause with no operator is accepted only as a bare boolean literal, optionally in
            // parentheses such as '(true)'; anything else, including an empty clause, throws.
            if (tokens.Count < 2)
            {
                if (tokens.Count == 1 && tokens[0].Trim().Trim(new[] {'(', ')'}).IsBoolean())
                {
                    return tokens[0].ToBoolean().ToString().ToLower();
                }

                throw new Exception($"Wrong tokens count: <{token}>");
            }

            // The alias is trimmed, backticks are removed, and every run of letters between double
            // underscores is deleted before lookup, so '`__x__age`' looks up 'age'.
            var leftExp = Regex.Replace(tokens.ElementAt(0).Trim().Replace("`",""), "__[a-zA-Z]+__", string.Empty);
            var jsField = GetField(leftExp, jsFieldData);
            // A left side that is not an alias must pass HasKeyWord, such as a js: script or a
            // true/false literal; it is then used as the value itself.
            if (jsField == null && !HasKeyWord(leftExp))
                throw new Exception($"Field <{tokens.ElementAt(0)}> from token <{token}> isn't found");
            // A found field contributes its serialized value, not its alias; a field with a null
            // or empty value yields an empty operand list, which is what ISNULL tests.
            var leftVal = jsField != null ? Serialize(jsField.value) : leftExp;
            var leftOperands = GetOperandValues((leftVal ?? "").Trim(), js);
            // The operator is the exact regex match with no spaces, as the switch in
            // CalculateExpression requires.
            var operation = tokens.ElementAt(1);

            IList<string> rightOperands = new List<string>();
            // Without a right side, as for ISNULL and ISNOTNULL, the right list stays empty.
            if (tokens.Count > 2)
                rightOperands = GetOperandValues(tokens.ElementAt(2).Trim(), js);

            // The field, null when a keyword stands on the left, decides the comparison type in
            // CalculateExpression.
            return CalculateExpression(jsField, leftOperands, operation, rightOperands).ToString().ToLower();
        }
        
        /// <summary>
        /// Turns a field value into the text the comparisons parse. Null, or a value whose text is
        /// empty, gives an empty string. Doubles and floats use the invariant culture, so the
        /// decimal separator is '.'; other primitives and strings use their plain text. Anything
        /// else, such as arrays or dates, goes through Json.NET in compact form with the double and
        /// date converters.
        /// </summary>
        private static string Serialize(object value)
        {
            if (string.IsNullOrEmpty($"{value}")) 
                return string.Empty;
            
            var type = value.GetType();

            if (type == typeof(double) || type == typeof(float))
                return ((IFormattable) value).ToString(null, CultureInfo.InvariantCulture);

            if (type.IsPrimitive || type == typeof(string))
                return $"{value}";

            var converters = new JsonConverter[]
            {
                new DoubleFormatConverter(), 
                new DateTimeFormatConverter(FullDateMaskForVisualValue)
            };

            return JsonConvert.SerializeObject(value, Formatting.None, converters);
        }

        /// <summary>
        /// Accepts, case-insensitively, a left side that matches no field: an empty side, or text
        /// containing js:, 'true' or 'false'. Because it tests Contains, any text holding 'true' or
        /// 'false' anywhere qualifies.
        /// </summary>
        private static bool HasKeyWord(string keyWord)
        {
            return string.IsNullOrEmpty(keyWord) ||
                    keyWord.ToLower().Contains(JsPrefix) || 
                    keyWord.ToLower().Contains("true") ||
                    keyWord.ToLower().Contains("false");
        }

        /// <summary>
        /// First field whose alias equals the token by object.Equals, which for strings is a
        /// case-sensitive match; duplicate aliases resolve to the first, and no match gives null.
        /// </summary>
        private static IJsFieldData? GetField(string token, IEnumerable<IJsFieldData> jsFieldData) =>
            jsFieldData.FirstOrDefault(x => Equals(x.alias, token));

        /// <summary>
        /// Turns one side of a clause into a list of operand strings; an empty side gives an empty
        /// list. One outer pair of parentheses is dropped and a bracketed js: list is run as one
        /// script. Any other side is split into items, each trimmed; js: items are run as scripts
        /// and empty items are dropped.
        /// </summary>
        private static IList<string> GetOperandValues(string? val, IJsEnvironment js)
        {
            if (string.IsNullOrEmpty(val))
                return new List<string>();
            
            val = val.Trim();
            
            if (val.StartsWith("(") && val.EndsWith(")"))
            {
                val = val.Substring(1, val.Length - 2);
            }
            
            if(val.Contains(JsPrefix))
            {
                if(val.StartsWith("[") || val.StartsWith("js:["))
                {
                    if (val.EndsWith("]") || val.EndsWith("];"))
                    {
                        // Every 'js:' is removed, so for 'js:[a, b]' the script run is '[a, b]'
                        // and its results are flattened to strings.
                        return ExecuteScript(val.Replace(JsPrefix, string.Empty), js);
                    }
                }   
            }
            
            // Items are split on commas only when the side holds a bracketed list; a comma inside
            // a quoted item splits it too.
            var operandTokens = Trim(GetOperandTokens(val));
            var operands = new List<string>();

            // Percent signs are kept only where every item has them in the same place: they are
            // stripped from each item and put back uniformly. For '[%ab, %cd]' both items keep a
            // leading '%', but for '[%ab, cd%]' neither flag holds, so both items lose their
            // percents.
            var startsWithPercents = operandTokens.All(x => x.StartsWith("%"));
            var endsWithPercents = operandTokens.All(x => x.EndsWith("%"));

            foreach (var operandToken in operandTokens)
            {
                // A js: item is run with its percents removed, and each value it returns gets the
                // shared percents back.
                if (operandToken.Contains(JsPrefix))
                {
                    operands.AddRange(
                        WrapWithPercents(ExecuteScript(
                            operandToken.Replace(JsPrefix, string.Empty).Replace("%", string.Empty), js), 
                            startsWithPercents, 
                            endsWithPercents));
                } else if(!string.IsNullOrEmpty(operandToken))
                {
                    // Empty items are skipped here, but they still took part in the percent checks
                    // above.
                    operands.AddRange(
                        WrapWithPercents(operandToken.Replace("%", string.Empty).ToStringArray(), 
                            startsWithPercents, 
                            endsWithPercents));
                }
            }

            return operands;
        }

        /// <summary>
        /// A value with a '[' followed later by a ']' has every bracket removed and is split on
        /// commas, dropping empty pieces, so '[1, 2]' gives '1' and ' 2'. Any other value stays a
        /// single item.
        /// </summary>
        private static IList<string> GetOperandTokens(string val)
        {
            return Regex.IsMatch(val, BracketsPattern)
                ? val.RemoveSubstrings(new[] {"[", "]"}).Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries).ToList()
                : new List<string> {val};
        }
        
        /// <summary>
        /// Runs the script in js and reads its completion value: an object array is flattened, any
        /// other non-null value becomes its text, and null gives an empty list.
        /// </summary>
        private static IList<string> ExecuteScript(string script, IJsEnvironment js)
        {
            js.Execute(script, true, true);
            var completionValue = js.GetCompletionValue();
            
            if (completionValue is object[] arr)
                return GetCompletionValueFromArray(arr);
            
            if (completionValue != null)
                return new List<string>() {completionValue.ToString()};
            
            return new List<string>();
        }
        
        /// <summary>
        /// Depth-first flattening of nested arrays, so [1, [2, 3]] gives '1', '2', '3'; null
        /// elements become empty strings through interpolation.
        /// </summary>
        private static IList<string> GetCompletionValueFromArray(object[] arr)
        {
            var completionValue = new List<string>();
            foreach (var o in arr)
            {
                if (o is object[] subArr)
                    completionValue.AddRange(GetCompletionValueFromArray(subArr));
                else
                    completionValue.Add($"{o}");
            }

            return completionValue;
        }

        private static IList<string> Trim(IList<string> operands)
        {
            return operands.Select(x => x.Trim()).ToList();
        }

        private static IList<string> WrapWithPercents(
            IList<string> operands,
            bool          startsWithPercents,
            bool          endsWithPercents
        )
        {
            return operands.Select(x => WrapWithPercents(x, startsWithPercents, endsWithPercents)).ToList();
        }

        /// <summary>
        /// Puts '%' back on the sides the flags ask for; 'ab' with both flags set gives '%ab%'.
        /// </summary>
        private static string WrapWithPercents(
            string operand,
            bool   startsWithPercents,
            bool   endsWithPercents
        )
        {
            return (startsWithPercents ? "%" : string.Empty) + operand + (endsWithPercents ? "%" : string.Empty);
        }

        /// <summary>
        /// Chooses the comparison for the operator. Without a field, as for a literal or js: left
        /// side, the type is taken as Boolean. ISNULL and ISNOTNULL only count the left operands,
        /// so they work for any type.
        /// </summary>
        private bool CalculateExpression(
            IJsFieldData? jsFieldDataItem,
            IList<string> leftOperands, 
            string operation, 
            IList<string> rightOperands
        )
        {
            var type = jsFieldDataItem?.type ?? CustomFieldType.Boolean;
            object subType = jsFieldDataItem?.subType;
            switch (operation)
            {
                case "ISNOTNULL":
                    return leftOperands.Count > 0;
                case "ISNULL":
                    return leftOperands.Count == 0;
                case ">=":
                    return CalculateGreaterOrEqual(leftOperands, rightOperands, type, subType);
                case ">":
                    return CalculateGreater(leftOperands, rightOperands, type, subType);
                case "<=":
                    return CalculateLessOrEqual(leftOperands, rightOperands, type, subType);
                case "<":
                    return CalculateLess(leftOperands, rightOperands, type, subType);
                case "!=":
                    return CalculateNotEqual(leftOperands, rightOperands, type, subType);
                case "=":
                    return CalculateEqual(leftOperands, rightOperands, type, subType);
                case "NOTIN":
                    return CalculateNotIn(leftOperands, rightOperands, type, subType);
                case "IN":
                    return CalculateIn(leftOperands, rightOperands, type, subType);
                case "NOTON":
                    return CalculateNotOn(leftOperands, rightOperands, type);
                case "ON":
                    return CalculateOn(leftOperands, rightOperands, type);
                case "NOTLIKE":
                    // Same percent rules as LIKE below, with each result negated.
                    if (rightOperands.All(x => x.StartsWith("%") && x.EndsWith("%")))
                        return CalculateNotLike(jsFieldDataItem, leftOperands, RemovePercents(rightOperands), type);
                    if (rightOperands.All(x => x.StartsWith("%")))
                        return !CalculateEndsWith(jsFieldDataItem, leftOperands, RemovePercents(rightOperands), type);
                    if (rightOperands.All(x => x.EndsWith("%")))
                        return !CalculateStartsWith(jsFieldDataItem, leftOperands, RemovePercents(rightOperands), type);
                    return CalculateNotLike(jsFieldDataItem, leftOperands, rightOperands, type);
                case "LIKE":
                    // Percents on the right pick the match: items all wrapped in '%' mean
                    // contains, all starting with '%' mean ends-with, all ending with '%' mean
                    // starts-with, and items without them are matched as contains with their text
                    // as written. So '%abc' checks that the value ends with 'abc'. An empty right
                    // list takes this first branch, since All is true for no items.
                    if (rightOperands.All(x => x.StartsWith("%") && x.EndsWith("%")))
                        return CalculateLike(jsFieldDataItem, leftOperands, RemovePercents(rightOperands), type);
                    // The ends-with and starts-with paths accept only String, Text, Array and Set
                    // and throw for any other type, while the plain contains path accepts more.
                    if (rightOperands.All(x => x.StartsWith("%")))
                        return CalculateEndsWith(jsFieldDataItem, leftOperands, RemovePercents(rightOperands), type);
                    if (rightOperands.All(x => x.EndsWith("%")))
                        return CalculateStartsWith(jsFieldDataItem, leftOperands, RemovePercents(rightOperands), type);
                    return CalculateLike(jsFieldDataItem, leftOperands, rightOperands, type);
                case "ENDSWITH":
                    return CalculateEndsWith(jsFieldDataItem, leftOperands, rightOperands, type);
                case "STARTSWITH":
                    return CalculateStartsWith(jsFieldDataItem, leftOperands, rightOperands, type);
                default:
                    throw new Exception($"Not support Unknown operation for {type.GetDescription()} type");
            }
        }

        /// <summary>
        /// Removes every '%' anywhere in each item, not only at the ends.
        /// </summary>
        private static List<string> RemovePercents(IList<string> rightOperands)
        {
            return rightOperands.Select(x => x.Replace("%","")).ToList();
        }

        private bool CalculateGreaterOrEqual(
            IList<string> leftOperands,
            IList<string> rightOperands, 
            CustomFieldType type,
            object subType
        )
        {
            switch (type)
            {
                case CustomFieldType.Float:
                    var leftFloat = leftOperands.FirstOrDefault().ToDouble();
                    var rightFloat = rightOperands.FirstOrDefault().ToDouble();
                    // The result is false whenever either side has no value.
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftFloat >= rightFloat;
                case CustomFieldType.String:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                    var left = leftOperands.FirstOrDefault().ToNumeric();
                    var right = rightOperands.FirstOrDefault().ToNumeric();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && left >= right;
                case CustomFieldType.Boolean:
                    return false;
                case CustomFieldType.Date:
                    // For Date, an empty left side is true exactly when the right side is also
                    // empty, so two missing dates count as >=.
                    if(leftOperands.Count == 0)
                    {
                        return rightOperands.Count == 0;
                    }
                    // Both sides are converted with ToUniversalTime before their ticks are
                    // compared.
                    var leftDateTime = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var rightDateTime = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    return leftDateTime.Ticks >= rightDateTime.Ticks;
                // Only arrays whose subType is CustomFieldArrayType.Integer match here; subType is
                // unboxed to that enum, and other arrays fall to the default.
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    var leftArrInt = leftOperands.FirstOrDefault()?.ToNumeric();
                    var rightArrInt = rightOperands.FirstOrDefault()?.ToNumeric();
                    return  leftOperands.Count > 0 && rightOperands.Count > 0 && leftArrInt >= rightArrInt;
                default:
                    throw new Exception($"Not support >= operation for {type.GetDescription()} type");
            }
        }
        
        /// <summary>
        /// Strict counterpart of the &gt;= method. Date needs both sides present rather than
        /// treating two empty dates as a match, and unsupported types, Boolean among them, give
        /// false.
        /// </summary>
        private bool CalculateGreater(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            switch (type)
            {
                case CustomFieldType.Float:
                    var leftFloat = leftOperands.FirstOrDefault().ToDouble();
                    var rightFloat = rightOperands.FirstOrDefault().ToDouble();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftFloat > rightFloat;
                case CustomFieldType.String:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                    var left = leftOperands.FirstOrDefault().ToNumeric();
                    var right = rightOperands.FirstOrDefault().ToNumeric();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && left > right;
                case CustomFieldType.Date:
                    var leftDateTime = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var rightDateTime = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftDateTime.Ticks > rightDateTime.Ticks;
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    var leftArrInt = leftOperands.FirstOrDefault()?.ToNumeric();
                    var rightArrInt = rightOperands.FirstOrDefault()?.ToNumeric();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftArrInt > rightArrInt;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Mirror of the &gt;= method using &lt;=, including its rule that two empty Date sides
        /// give true; unsupported types give false instead of throwing.
        /// </summary>
        private bool CalculateLessOrEqual(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            switch (type)
            {
                case CustomFieldType.Float:
                    var leftFloat = leftOperands.FirstOrDefault().ToDouble();
                    var rightFloat = rightOperands.FirstOrDefault().ToDouble();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftFloat <= rightFloat;
                case CustomFieldType.String:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                    var left = leftOperands.FirstOrDefault().ToNumeric();
                    var right = rightOperands.FirstOrDefault().ToNumeric();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && left <= right;
                case CustomFieldType.Boolean:
                    return false;
                case CustomFieldType.Date:
                    if(leftOperands.Count == 0)
                    {
                        return rightOperands.Count == 0;
                    }
                    var leftDateTime = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var rightDateTime = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    return leftDateTime.Ticks <= rightDateTime.Ticks;
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    var leftArrInt = leftOperands.FirstOrDefault()?.ToNumeric();
                    var rightArrInt = rightOperands.FirstOrDefault()?.ToNumeric();
                    return  leftOperands.Count > 0 && rightOperands.Count > 0 && leftArrInt <= rightArrInt;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Mirror of the &gt; method using &lt;; unsupported types give false.
        /// </summary>
        private bool CalculateLess(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            switch (type)
            {
                case CustomFieldType.Float:
                    var leftFloat = leftOperands.FirstOrDefault().ToDouble();
                    var rightFloat = rightOperands.FirstOrDefault().ToDouble();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftFloat < rightFloat;
                case CustomFieldType.String:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                    var left = leftOperands.FirstOrDefault().ToNumeric();
                    var right = rightOperands.FirstOrDefault().ToNumeric();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && left < right;
                case CustomFieldType.Date:
                    var leftDateTime = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var rightDateTime = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftDateTime.Ticks < rightDateTime.Ticks;
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    var leftArrInt = leftOperands.FirstOrDefault()?.ToNumeric();
                    var rightArrInt = rightOperands.FirstOrDefault()?.ToNumeric();
                    return leftOperands.Count > 0 && rightOperands.Count > 0 && leftArrInt < rightArrInt;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Inequality of the first values by type, or of whole lists for arrays and sets. For
        /// Integer, Reference or Money, two empty sides compare null with null and are therefore
        /// equal.
        /// </summary>
        private bool CalculateNotEqual(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            switch (type)
            {
                case CustomFieldType.Float:
                    var leftFloat = leftOperands.FirstOrDefault().ToDouble();
                    var rightFloat = rightOperands.FirstOrDefault().ToDouble();
                    // Values closer than Eps count as equal.
                    return Math.Abs(leftFloat - rightFloat) > Eps;
                // A String pair whose first values are both digits-only is compared as integers,
                // so '007' and '7' are equal; other strings fall through to the text comparison
                // below.
                case CustomFieldType.String when 
                    leftOperands.FirstOrDefault()?.IsDigitsOnly() == true && 
                    rightOperands.FirstOrDefault()?.IsDigitsOnly() == true:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                case CustomFieldType.Money:
                    int? leftInteger = leftOperands.FirstOrDefault()?.ToNumeric();
                    int? rightInteger = rightOperands.FirstOrDefault()?.ToNumeric();
                    return leftInteger != rightInteger;
                case CustomFieldType.String:
                case CustomFieldType.Text:
                    // Text comparison ignores case and removes all quote marks, so "'Abc'" equals
                    // 'abc'.
                    return !EqualsStrings(leftOperands.FirstOrDefault(), rightOperands.FirstOrDefault());
                case CustomFieldType.Boolean:
                    var leftBoolean = leftOperands.FirstOrDefault()?.ToBoolean();
                    var rightBoolean = rightOperands.FirstOrDefault()?.ToBoolean();
                    // Two empty sides give null on both and count as equal.
                    return leftBoolean != rightBoolean;
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    // Lists of equal length differ only if some left item, as a number, is missing
                    // from the right; repeats are not counted, so [1, 1, 2] equals [1, 2, 2].
                    // Lists of different length always differ.
                    if (leftOperands.Count == rightOperands.Count)
                        return leftOperands
                            .Select(x => x.ToNumeric())
                            .Any(y => !rightOperands.Select(z => z.ToNumeric()).Contains(y));
                    return true;
                case CustomFieldType.Array:
                    // Same rule for other arrays, comparing items with quotes removed but case
                    // kept.
                    if (leftOperands.Count == rightOperands.Count)
                        return leftOperands
                            .Select(NormalizeStrValue)
                            .Any(y => !rightOperands.Select(NormalizeStrValue).Contains(y));
                    return true;
                case CustomFieldType.Date:
                    var leftDateTime = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var rightDateTime = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    return leftDateTime.Ticks != rightDateTime.Ticks;
                case CustomFieldType.Set:
                    // A Set matches only with the same count and every left string present in the
                    // right, compared exactly.
                    return leftOperands.Count != rightOperands.Count || leftOperands.Any(x => !rightOperands.Contains(x));
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// The negation of <see cref="CalculateNotEqual"/> for the types it compares; any other
        /// type gives false.
        /// </summary>
        private bool CalculateEqual(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            // Because this negates, the tolerances and conversions carry over: Float values within
            // Eps, and digits-only strings such as '007' and '7', are equal.
            return type is CustomFieldType.Float or CustomFieldType.String or CustomFieldType.Integer
                       or CustomFieldType.Reference or CustomFieldType.Money or CustomFieldType.Text
                       or CustomFieldType.Boolean or CustomFieldType.Array or CustomFieldType.Date or CustomFieldType.Set
                   && !CalculateNotEqual(leftOperands, rightOperands, type, subType);
        }
        
        /// <summary>
        /// Two nulls are equal, and a null never equals a string.
        /// </summary>
        private static bool EqualsStrings(string? a, string? b)
        {
            return Equals(NormalizeStrValue(a?.ToLower()), NormalizeStrValue(b?.ToLower()));
        }
        
        /// <summary>
        /// Removes every single and double quote, including ones inside the text, so it's becomes
        /// its.
        /// </summary>
        private static string? NormalizeStrValue(string? str)
        {
            return str?.Replace("'", "").Replace("\"", "");
        }

        /// <summary>
        /// True when the left value matches none of the right values; an empty side on either end
        /// gives true before the type is looked at. Float, Integer-like and array types test the
        /// first left value, while Set needs no left value, as a number, to be in the right list.
        /// </summary>
        private bool CalculateNotIn(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            if (leftOperands.Count == 0 || rightOperands.Count == 0)
            {
                return true;
            }

            switch (type)
            {
                case CustomFieldType.Float:
                    if (leftOperands.Count == 0)
                        return true;

                    return !rightOperands.Any(rightOperand =>
                        CalculateEqual(leftOperands, new List<string> {rightOperand}, type, subType));
                case CustomFieldType.String when 
                    leftOperands.FirstOrDefault()?.IsDigitsOnly() == true && 
                    rightOperands.FirstOrDefault()?.IsDigitsOnly() == true:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                case CustomFieldType.Money:
                    if (leftOperands.Count == 0)
                        return true;
                    var leftInt = leftOperands.FirstOrDefault().ToNumeric();
                    return rightOperands
                        .Select(rightOperand => rightOperand.ToNumeric())
                        .All(rightInt => leftInt != rightInt);
                case CustomFieldType.Set:
                    if (leftOperands.Count == 0)
                        return true;
                    var rightIntOperands = rightOperands.Select(x => x.ToNumeric());
                    return leftOperands.Count > 0 && leftOperands.All(leftOperand => !rightIntOperands.Contains(leftOperand.ToNumeric()));
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    if (leftOperands.Count == 0)
                        return true;
                    var leftIntArr = leftOperands.FirstOrDefault().ToNumeric();
                    return rightOperands
                        .Select(rightOperand => rightOperand.ToNumeric())
                        .All(rightInt => leftIntArr != rightInt);
                case CustomFieldType.Array:
                    if (leftOperands.Count == 0)
                        return true;
                    return rightOperands.All(rightStrArr =>
                        !Equals(NormalizeStrValue(leftOperands.FirstOrDefault()), NormalizeStrValue(rightStrArr)));
                case CustomFieldType.String:
                case CustomFieldType.Text:
                    // String and Text need no exact case-insensitive match, whereas IN below only
                    // needs a right value to contain the left value.
                    return rightOperands.All(x => !EqualsStrings(leftOperands.FirstOrDefault(), x));
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the left value matches any right value; an empty side on either end gives
        /// false. Float checks every left item against every right item with Eps tolerance, Set
        /// needs any left number among the right numbers, and the other types use the first left
        /// value.
        /// </summary>
        private bool CalculateIn(
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type,
            object subType)
        {
            if (leftOperands.Count == 0 || rightOperands.Count == 0)
            {
                return false;
            }
            
            switch (type)
            {
                case CustomFieldType.Float:
                    return leftOperands.Any(leftOperand =>
                        rightOperands.Any(rightOperand => CalculateEqual(new List<string> {leftOperand},
                            new List<string> {rightOperand}, type, subType)));
                case CustomFieldType.String when 
                    leftOperands.FirstOrDefault()?.IsDigitsOnly() == true && 
                    rightOperands.FirstOrDefault()?.IsDigitsOnly() == true:
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                case CustomFieldType.Money:
                    if (leftOperands.Count == 0)
                        return rightOperands.Count == 0;
                    var leftInt = leftOperands.FirstOrDefault().ToNumeric();
                    return rightOperands.Select(rightOperand => rightOperand.ToNumeric()).Any(rightInt => leftInt == rightInt);
                case CustomFieldType.Set:
                    var rightIntOperands = rightOperands.Select(x => x.ToNumeric());
                    return leftOperands.Count > 0 && leftOperands.Any(leftOperand => rightIntOperands.Contains(leftOperand.ToNumeric()));
                case CustomFieldType.Array when (CustomFieldArrayType)subType == CustomFieldArrayType.Integer:
                    var leftIntArr = leftOperands.FirstOrDefault().ToNumeric();
                    return rightOperands.Select(rightOperand => rightOperand.ToNumeric())
                        .Any(rightInt => leftIntArr == rightInt);
                case CustomFieldType.Array:
                    return rightOperands.Any(rightStrArr =>
                        Equals(NormalizeStrValue(leftOperands.FirstOrDefault()), NormalizeStrValue(rightStrArr)));
                case CustomFieldType.String:
                case CustomFieldType.Text:
                    // String and Text use containment: left 'ab' is IN ['abc', 'x'] because 'abc'
                    // contains 'ab', with case and quotes ignored.
                    return rightOperands.Any(x => leftOperands.Count > 0 && ContainsString(x, leftOperands.FirstOrDefault()));
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// True when a, lowercased and without quotes, contains b treated the same way; a null a
        /// gives false, and a null b is read as empty, which every non-null a contains.
        /// </summary>
        private bool ContainsString(string? a, string? b)
        {
            return NormalizeStrValue(a?.ToLower())?.Contains(NormalizeStrValue(b?.ToLower() ?? "")) ?? false;
        }

        private bool CalculateNotOn(IList<string> leftOperands, IList<string> rightOperands, CustomFieldType type)
        {
            // One right value means "not on that UTC calendar day", the negation of ON. Two or more
            // mean outside the inclusive range from the first to the last value.
            if (type == CustomFieldType.Date)
            {
                var onlyDate = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                var firstOnlyDate = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                var lastOnlyDate = rightOperands.LastOrDefault().ToDateTime().ToUniversalTime();
                if (rightOperands.Count == 1)
                {
                    return !CalculateOn(leftOperands, rightOperands, type);
                }

                // With three or more right values, only the first and last serve as bounds.
                return onlyDate.Ticks < firstOnlyDate.Ticks || onlyDate.Ticks > lastOnlyDate.Ticks;
            }
            
            // Only Date is accepted here, although ON also accepts numeric types.
            throw new Exception($"Not support NOTON operation for {type.GetDescription()} type");
        }

        /// <summary>
        /// For Date, one right value matches any time on the same UTC year and day of year, while
        /// two or more form an inclusive range between the first and last values. Integer,
        /// Reference, Set and Float need exactly two right values and are true when any left value
        /// lies between them inclusive; [1, 10] accepts 5, but [10, 1] accepts nothing because the
        /// bounds are not reordered. Other types throw.
        /// </summary>
        private bool CalculateOn(IList<string> leftOperands, IList<string> rightOperands, CustomFieldType type)
        {
            switch (type)
            {
                case CustomFieldType.Date:
                    var onlyDate = leftOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var firstOnlyDate = rightOperands.FirstOrDefault().ToDateTime().ToUniversalTime();
                    var lastOnlyDate = rightOperands.LastOrDefault().ToDateTime().ToUniversalTime();

                    if (rightOperands.Count == 1)
                    {
                        return onlyDate.Year == firstOnlyDate.Year && onlyDate.DayOfYear == firstOnlyDate.DayOfYear;
                    }

                    // The range compares exact ticks, unlike the single-day test, so a range whose
                    // last value is at midnight excludes later times that day.
                    return (onlyDate.Ticks >= firstOnlyDate.Ticks && lastOnlyDate.Ticks >= onlyDate.Ticks);
                case CustomFieldType.Integer:
                case CustomFieldType.Reference:
                case CustomFieldType.Set:
                    return leftOperands.Count > 0 && rightOperands.Count == 2 && leftOperands.Any(leftOperand =>
                        rightOperands[0].ToNumeric() <= leftOperand.ToNumeric() &&
                        rightOperands[1].ToNumeric() >= leftOperand.ToNumeric());
                case CustomFieldType.Float:
                    return leftOperands.Count > 0 && rightOperands.Count == 2 && leftOperands.Any(leftOperand =>
                        rightOperands[0].ToDouble() <= leftOperand.ToDouble() &&
                        rightOperands[1].ToDouble() >= leftOperand.ToDouble());
                default:
                    throw new Exception($"Not support ON operation for {type.GetDescription()} type");
            }
        }
        
        /// <summary>
        /// Negated substring match. Text, and String when either first value is present and not
        /// digits-only, compare the first values. A Reference with a non-numeric right side
        /// searches the field's visible value instead of its stored value, and Array and Set search
        /// the visible items. Anything else, digits-only String pairs included, throws.
        /// </summary>
        private bool CalculateNotLike(
            IJsFieldData? jsFieldData,
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type)
        {
            switch (type)
            {
                case CustomFieldType.Text:
                case CustomFieldType.String
                    when leftOperands.FirstOrDefault()?.IsDigitsOnly() == false
                         || rightOperands.FirstOrDefault()?.IsDigitsOnly() == false:
                    return !ContainsString(leftOperands?.FirstOrDefault(), rightOperands?.FirstOrDefault());
                case CustomFieldType.Reference 
                    when rightOperands.FirstOrDefault()?.IsDigitsOnly() == false:
                    if (leftOperands.Count == 0 && rightOperands.Count == 0)
                    {
                        return true;
                    }
                    if (rightOperands.Count > 0)
                    {
                        return !ContainsString(jsFieldData?.visibleValue?.ToString(), rightOperands.FirstOrDefault());
                    }
                    return false;

            }

            // Type can be Array or Set only when a field was found, since a missing field gives
            // Boolean, so jsFieldData is set here. The visible value is used as a string array, or
            // its text is converted with ToStringArray.
            if (type == CustomFieldType.Array || type == CustomFieldType.Set)
            {
                var visualValue = (jsFieldData.visibleValue?.GetType().IsArray ?? false)
                    ? (string[])jsFieldData.visibleValue
                    : (jsFieldData.visibleValue?.ToString().ToStringArray() ?? new string[]{});

                // True with no right values, or when at least one right value is found in none of
                // the visible items.
                return rightOperands.Count <= 0 || !rightOperands.All(x => visualValue.Any(y => ContainsString(y, x)));
            }
            
            throw new Exception($"Not support NOTLIKE operation for {type.GetDescription()} type");
        }
        
        /// <summary>
        /// Substring match. A Reference with a non-numeric right side searches the field's visible
        /// value, and any other Reference throws. Array and Set need every right value found in
        /// some visible item. Every other type, including Boolean for a missing field, compares the
        /// first values with ContainsString.
        /// </summary>
        private bool CalculateLike(
            IJsFieldData? jsFieldData,
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type)
        {
            switch (type)
            {
                case CustomFieldType.Reference 
                    when rightOperands.FirstOrDefault()?.IsDigitsOnly() == false:
                    if (leftOperands.Count == 0 && rightOperands.Count == 0)
                    {
                        return true;
                    }
                    if (rightOperands.Count > 0)
                    {
                        return ContainsString(jsFieldData?.visibleValue?.ToString(), rightOperands.FirstOrDefault());
                    }
                    return false;
                case CustomFieldType.Reference:
                    throw new Exception($"Not support LIKE operation for {type.GetDescription()} type");
            }
            
            if (type == CustomFieldType.Array || type == CustomFieldType.Set)
            {
                var visualValue = (jsFieldData.visibleValue?.GetType().IsArray ?? false)
                    ? (string[])jsFieldData.visibleValue
                    : (jsFieldData.visibleValue?.ToString().ToStringArray() ?? new string[]{});

                // An empty right list gives false here, the opposite of the NOTLIKE rule.
                return rightOperands.Count > 0 && rightOperands.All(x => visualValue.Any(y => ContainsString(y, x)));
            }
            
            // With no right value, ContainsString reads it as empty, so any present left value
            // matches.
            return ContainsString(leftOperands?.FirstOrDefault(), rightOperands?.FirstOrDefault());
        }
        
        /// <summary>
        /// Suffix test on the first values, ignoring case and quotes; an empty left side gives
        /// false, and an empty right side matches any present left value. For Array and Set only
        /// the first visible item is tested. Other types throw.
        /// </summary>
        private bool CalculateEndsWith(
            IJsFieldData? jsFieldData,
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type)
        {
            switch (type)
            {
                case CustomFieldType.String:
                case CustomFieldType.Text:
                    return leftOperands?.Select(NormalizeStrValue).FirstOrDefault()?.ToLower().EndsWith(NormalizeStrValue(rightOperands?.FirstOrDefault()?.ToLower()) ?? string.Empty) ?? false;
                case CustomFieldType.Array:
                case CustomFieldType.Set:
                    var visualValue = (jsFieldData.visibleValue?.GetType().IsArray ?? false)
                        ? (string[])jsFieldData.visibleValue
                        : (jsFieldData.visibleValue?.ToString().ToStringArray() ?? new string[]{});
                    return visualValue?.Select(NormalizeStrValue)?.FirstOrDefault()?.ToLower()
                        .EndsWith(NormalizeStrValue(rightOperands?.FirstOrDefault()?.ToLower()) ?? string.Empty) ?? false;
            }
            
            throw new Exception($"Not support ENDSWITH operation for {type.GetDescription()} type");
        }
        
        /// <summary>
        /// Prefix counterpart of CalculateEndsWith with the same rules; for Array and Set only the
        /// first visible item is tested.
        /// </summary>
        private bool CalculateStartsWith(
            IJsFieldData? jsFieldData,
            IList<string> leftOperands, 
            IList<string> rightOperands,
            CustomFieldType type)
        {
            switch (type)
            {
                case CustomFieldType.String:
                case CustomFieldType.Text:
                    return leftOperands?.Select(NormalizeStrValue).FirstOrDefault()?.ToLower().StartsWith(NormalizeStrValue(rightOperands?.FirstOrDefault()?.ToLower()) ?? string.Empty) ?? false;
                case CustomFieldType.Array:
                case CustomFieldType.Set:
                    var visualValue = (jsFieldData.visibleValue?.GetType().IsArray ?? false)
                        ? (string[])jsFieldData.visibleValue
                        : (jsFieldData.visibleValue?.ToString().ToStringArray() ?? new string[]{});
                    return visualValue?.Select(NormalizeStrValue)?.FirstOrDefault()?.ToLower()
                        .StartsWith(NormalizeStrValue(rightOperands?.FirstOrDefault()?.ToLower()) ?? string.Empty) ?? false;
            }
            
            throw new Exception($"Not support STARTSWITH operation for {type.GetDescription()} type");
        }
    }
}
