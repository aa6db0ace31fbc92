/*
 * Gives scripts the request context: the model alias, the current and parent record attributes,
 * and default attribute values taken from the view's filter. getAttributesFromFilter looks up the
 * view by object and view id and fetches its filter condition. It splits the condition on boolean
 * operators, keeps "field = value" tokens whose field exists on the object, and joins the values
 * for each alias. The parent field named in RequestParams then sets the parent link. ToJson emits
 * the alias, the record JSON and ui_params.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using Jint.Native;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Converters;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsPlasticineRequestWrapper : IJsonSerializable
{
    /// <summary>
    /// Matches the "^OR", "^^" and "^|" separators between conditions.
    /// </summary>
    private const string BoolOperationPattern = "\\^OR|\\^\\^|\\^\\|";
    /// <summary>
    /// In regex alternation the leftmost alternative wins, so "!=", "&lt;=" and "&gt;=" come before
    /// "&lt;", "&gt;" and "=", and NOTLIKE before LIKE, to keep two-character operators whole.
    /// </summary>
    private const string SimpleOperandPattern = "\\^OR|\\^\\^|\\^\\|\\bNOTON\\b|\\bON\\b|NOTLIKE|LIKE|!=|<=|>=|<|>|=|\\bNOTIN\\b|\\bIN\\b|ENDSWITH|ISNOTNULL|ISNULL|STARTSWITH";
    /// <summary>
    /// Wrapped around every operator match so a split leaves the operator as its own token; any
    /// "&amp;&amp;&amp;" already in a condition also splits there.
    /// </summary>
    private const string Mask = "&&&";
    /// <summary>
    /// Strips double-underscore markers such as "__a__" from field aliases.
    /// </summary>
    private const string FieldAliasPattern = "__[a-zA-Z]+__";

    // dependencies
    private readonly ICustomObjectController _objectController;
    private readonly ICustomViewController _viewController;
    private readonly ICustomFieldController _fieldController;
    private readonly ICustomFilterController _filterController;

    // particular data
    private readonly int _coId;
    private readonly int _viewId;

    // abstract structure
    public object ui_params;

    // nested classes
    private readonly JsPlasticineRecordWrapper _record;
    private readonly JsPlasticineRecordWrapper _parentRecord;


    /// <summary>
    /// The alias is looked up on every read; it is not cached.
    /// </summary>
    public string modelAlias => GetModelAlias();
    /// <summary>
    /// Null when the request has no record; parentRecord behaves the same.
    /// </summary>
    public JsValue record => _record?.attributes;
    public JsValue parentRecord => _parentRecord?.attributes;
    /// <summary>
    /// Assigned after construction; getAttributesFromFilter reads CoId, ParentFieldId and
    /// ParentCiId from it.
    /// </summary>
    public InstanceActionExecution RequestParams { get; set; }

    public JsPlasticineRequestWrapper(ICustomObjectController objectController,
        ICustomViewController viewController,
        ICustomFieldController fieldController,
        ICustomFilterController filterController,
        JsPlasticineRecordWrapper record,
        JsPlasticineRecordWrapper parentRecord,
        int coId,
        int viewId)
    {
        _objectController = objectController;
        _viewController = viewController;
        _fieldController = fieldController;
        _filterController = filterController;
        _record = record;
        _parentRecord = parentRecord;
        _coId = coId;
        _viewId = viewId;
    }

    public JsPlasticineRecordWrapper getRecord()
    {
        return _record;
    }

    public JsPlasticineRecordWrapper getParentRecord()
    {
        return _parentRecord;
    }

    public JsValue getAttributesFromFilter(ExpandoObject args)
    {
        return getAttributesFromFilter();
    }

    public JsValue getAttributesFromFilter()
    {
        var attributes = GetAttributesFromViewFilter();
        if (RequestParams?.ParentFieldId != null)
        {
            // The parent field is looked up under RequestParams.CoId rather than the constructor's
            // object id; a missing model or field leaves the attributes unchanged.
            var parentAlias = _fieldController.GetModel()?
                .GetCustomFieldBy(RequestParams.CoId, RequestParams.ParentFieldId ?? -1)?
                .Alias;
            // The parent link replaces any value the view filter produced for the same alias.
            if (!string.IsNullOrEmpty(parentAlias))
                attributes[parentAlias] = RequestParams.ParentCiId;
        }

        return attributes.JsValueFromObject();
    }

    // Getting params
    private string GetModelAlias()
    {
        var customObject = _objectController.GetCustomObjectBy(_coId);
        return customObject?.Alias;
    }

    /// <summary>
    /// Returns null when the view or its filter is missing, which GetAttributesFromViewFilter
    /// treats as an empty condition.
    /// </summary>
    private string GetViewFilter()
    {
        var entryBy = _viewController.GetEntryBy(_coId, _viewId);
        if (entryBy?.Filter == default) return default;

        var filter = _filterController.GetEntryBy(_coId, entryBy.Filter.Id);
        return filter?.Condition;
    }

    // Builder filter conditions
    private KeyValuePair<string, string>? ParseFilterToken(string token)
    {
        // Example: "status = open" becomes ["status ", "=", " open"], because the "=" match is
        // masked and then split out.
        var items = GetTokens(token.RemoveSubstrings("{", "}"), SimpleOperandPattern);
        // A condition without a value, such as "x ISNULL", splits into two pieces and is dropped.
        if (items.Count < 3) return null;

        // Only equality gives a default; "!=", LIKE or IN conditions are discarded.
        var cond1 = items.ElementAt(1).Equals("=");
        if (!cond1) return null;

        // Backticks are removed, then markers, so "`__a__status`" becomes "status".
        var fieldAlias = Regex.Replace(items.ElementAt(0).Trim().Replace("`", ""), FieldAliasPattern, string.Empty);
        // Conditions on aliases that are not fields of this object are dropped.
        var field = _fieldController.GetModel().GetCustomFieldBy(_coId, fieldAlias);
        if (field == null) return null;

        return new KeyValuePair<string, string>(fieldAlias, items.ElementAt(2).Trim());
    }

    private static IList<string> GetTokens(string origin, string pattern)
    {
        var regex = new Regex(pattern);
        // $0 is the whole operator match, so the operator is kept between two masks.
        var s = regex.Replace(origin, $"{Mask}$0{Mask}");
        // RemoveEmptyEntries drops the empty pieces left when an operator starts or ends the
        // token.
        var split = s.Split(new[] { Mask }, StringSplitOptions.RemoveEmptyEntries);
        return split.ToList();
    }

    private Dictionary<string, object> GetAttributesFromViewFilter()
    {
        var viewFilter = GetViewFilter() ?? string.Empty;

        var boolOperandRegex = new Regex($" *(?:{BoolOperationPattern}) *");

        // Example: "status = open ^OR Status = closed" gives {"status": "open,closed"}, since
        // grouping ignores case and keeps the first spelling; an empty filter gives an empty
        // dictionary.
        return boolOperandRegex.Split(viewFilter)
            .Select(ParseFilterToken)
            .Where(x => x != null)
            .OfType<KeyValuePair<string, string>>()
            .GroupBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(x => x.Key, x => (object)string.Join(",", x.Select(y => y.Value)));
    }

    /*
     * Переопределяем сериализацию, одно из свойств не удается пропустить по настройке @JsonIgnore
     */
    public object ToJson()
    {
        // Leaves out parentRecord and RequestParams and expects _record to be set.
        return new
        {
            modelAlias,
            record = _record.ToJson(),
            ui_params
        };
    }
}
