using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Actions.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Actions.Standard.Models.Beans;

/// <summary>
/// A custom action rebuilt from its stored row.
/// </summary>
[DataContract]
public class CustomActionStandard : CustomAction
{
    /// <summary>
    /// Set from the stored row; not among the fields the base class holds.
    /// </summary>
    public int CoId { get; set; }

    public CustomActionStandard()
    {
    }

    /// <summary>
    /// Reverses CustomActionDto. An unknown stored type or icon name reads as Unknown / None, as
    /// when the action is read from the server.
    /// </summary>
    public CustomActionStandard(CustomActionDto dto)
    {
        _id = dto.Id;
        CoId = dto.CoId;
        _hash = dto.Hash;
        _name = dto.Name;
        _alias = dto.Alias;
        _clientHotButton = dto.ClientHotButton;
        _clientHotButtonOptions = JsonConvert.DeserializeObject<HotButtonOptions>(dto.ClientHotButtonOptions);
        _order = dto.Order;
        _externalId = dto.ExternalId;
        _script = dto.Script;
        _mobileClientScript = dto.MobileClientScript;
        _portalScript = dto.PortalScript;
        _responseScript = dto.ResponseScript;
        _condition = dto.Condition;
        _actionType = ReadEnum(dto.ActionType, CustomActionType.Unknown);
        _clientOnly = dto.ClientOnly;
        // A null list was stored as [], so this reads back as an empty list, not null.
        _fieldIds = JsonConvert.DeserializeObject<List<int>>(dto.FieldIds);
        _icon = ReadEnum(dto.Icon, CustomActionIcon.None);
        _options = JsonConvert.DeserializeObject<CustomActionOptions>(dto.Options);
        _viewMode = JsonConvert.DeserializeObject<CustomActionViewMode>(dto.ViewMode);
        // The view mode and view type are stored as JSON text, not as names like the type and
        // icon.
        _viewType = JsonConvert.DeserializeObject<CustomActionViewType>(dto.ViewType);
    }

    /// <summary>
    /// Any exception from the description lookup gives the fallback, so a name that is no longer
    /// known still loads the row.
    /// </summary>
    private static TEnum ReadEnum<TEnum>(string description, TEnum fallback) where TEnum : struct, Enum
    {
        try
        {
            return description.GetValueFromDescription<TEnum>();
        }
        catch (Exception)
        {
            return fallback;
        }
    }
}
