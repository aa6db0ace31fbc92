using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Models.Beans;

/// <summary>
/// A view of any type, built either from one element of the server's view array or from its
/// stored row.
/// </summary>
[DataContract]
public class CustomViewStandard : CustomView
{
    private const string KeyTypeToken = "type";
    private const string KeySearchOnMapToken = "search_on_map";

    /// <summary>
    /// Id of the custom object the view was stored under; 0 for a view read from the server.
    /// </summary>
    public int CoId { get; set; }

    public CustomViewStandard()
    {
    }

    /// <summary>
    /// The members come through their data contract names. The type and search_on_map travel as
    /// server names, so they are mapped through their descriptions; a name this version does not
    /// know reads as Unknown / Disabled.
    /// </summary>
    public CustomViewStandard(JToken token)
    {
        if (token is not JObject view)
        {
            return;
        }

        var members = (JObject) view.DeepClone();
        members.Remove(KeyTypeToken);
        members.Remove(KeySearchOnMapToken);
        using (var reader = members.CreateReader())
        {
            JsonSerializer.CreateDefault().Populate(reader, this);
        }

        _viewType = ReadEnum(view[KeyTypeToken], CustomViewType.Unknown);
        _searchOnMap = ReadEnum(view[KeySearchOnMapToken], SearchOnMapStates.Disabled);
    }

    /// <summary>
    /// Reverses CustomViewDto: nested parts, the type and search_on_map are JSON text.
    /// </summary>
    public CustomViewStandard(CustomViewDto dto)
    {
        _id = dto.Id;
        CoId = dto.CoId;
        _hash = dto.Hash;
        _layout = JsonConvert.DeserializeObject<CustomViewLayout>(dto.Layout);
        _filter = JsonConvert.DeserializeObject<CustomViewFilter>(dto.Filter);
        _name = dto.Name;
        _alias = dto.Alias;
        _order = dto.Order;
        _scriptVisibilityRule = dto.ScriptVisibilityRule;
        _viewType = JsonConvert.DeserializeObject<CustomViewType>(dto.ViewType);
        _visible = dto.Visible;
        _conditionScript = dto.ConditionScript;
        _searchOnMap = JsonConvert.DeserializeObject<SearchOnMapStates>(dto.SearchOnMap);
        _quickLegend = dto.QuickLegend;
        _appearance = dto.Appearance;
        _isEditable = dto.IsEditable;
        _cellEditCondition = dto.CellEditCondition;
        _displayEditIcon = dto.DisplayEditIcon;
        _canOpenForm = dto.CanOpenForm;
        _reportAlias = dto.ReportAlias;
        _showActionsOnGrid = dto.ShowActionsOnGrid;
        _defaultView = dto.DefaultView;
        _childViews = JsonConvert.DeserializeObject<List<CustomChildView>>(dto.ChildViews);
    }

    /// <summary>
    /// A string is a description (or member name), a number the stored value.
    /// </summary>
    private static TEnum ReadEnum<TEnum>(JToken token, TEnum fallback) where TEnum : struct, Enum
    {
        try
        {
            switch (token?.Type)
            {
                case JTokenType.String:
                    return ((string) token).GetValueFromDescription<TEnum>();
                case JTokenType.Integer:
                    return token.ToObject<TEnum>();
            }
        }
        catch (Exception)
        {
            // An unknown name keeps the fallback.
        }

        return fallback;
    }
}
