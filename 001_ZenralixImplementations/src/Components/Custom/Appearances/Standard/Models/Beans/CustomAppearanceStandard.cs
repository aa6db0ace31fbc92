using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Appearances.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Appearances.Standard.Models.Beans;

/// <summary>
/// An appearance rebuilt from its stored row.
/// </summary>
[DataContract]
public class CustomAppearanceStandard : CustomAppearance
{
    public int CoId { get; set; }

    public CustomAppearanceStandard()
    {
    }

    /// <summary>
    /// Reverses CustomAppearanceDto. An unknown stored type name reads as Unknown, as when the
    /// appearance is read from the server.
    /// </summary>
    public CustomAppearanceStandard(CustomAppearanceDto dto)
    {
        _id = dto.Id;
        CoId = dto.CoId;
        _hash = dto.Hash;
        try
        {
            // Only this lookup is guarded. Any exception gives Unknown, and the rest of the row
            // still loads.
            _type = dto.Type.GetValueFromDescription<AppearanceType>();
        }
        catch (Exception)
        {
            _type = AppearanceType.Unknown;
        }
        _name = dto.Name;
        _color = dto.Color;
        // Stored as a number and cast back. A number with no MapIcon member is kept as it is,
        // without error.
        _pinIcon = (MapIcon) dto.PinIcon;
        _showSitesUsers = dto.ShowSitesUsers;
        // The JSON-text fields are read without a guard. Text that cannot be parsed throws from
        // this constructor, and the text null gives a null field.
        _rules = JsonConvert.DeserializeObject<List<CustomAppearanceRule>>(dto.Rules);
        _pointRules = JsonConvert.DeserializeObject<List<CustomPointRule>>(dto.PointRules);
        _linkRules = JsonConvert.DeserializeObject<List<CustomLinkRule>>(dto.LinkRules);
        _segmentRules = JsonConvert.DeserializeObject<List<CustomSegmentRule>>(dto.SegmentRules);
        _startAtField = JsonConvert.DeserializeObject<AppearanceField>(dto.StartAtField);
        _endAtField = JsonConvert.DeserializeObject<AppearanceField>(dto.EndAtField);
        // Copied straight from the row, unlike the JSON-text fields around it.
        _accessFields = dto.AccessFields;
        _amPmGrouping = dto.AmPmGrouping;
        _summaryLoad = dto.SummaryLoad;
        _showCapacity = dto.ShowCapacity;
        _defaultBackgroundColor = dto.DefaultBackgroundColor;
        _defaultMarkColor = dto.DefaultMarkColor;
        _duration = JsonConvert.DeserializeObject<AppearanceDuration>(dto.Duration);
        _resource = JsonConvert.DeserializeObject<AppearanceResource>(dto.Resource);
        _textRules = JsonConvert.DeserializeObject<List<TextRule>>(dto.TextRules);
        _markRules = JsonConvert.DeserializeObject<List<MarkRule>>(dto.MarkRules);
        _backgroundColorRules = JsonConvert.DeserializeObject<List<BackgroundColorRule>>(dto.BackgroundColorRules);
        _options = dto.Options;
        _data = JsonConvert.DeserializeObject<List<AppearanceData>>(dto.Data);
        _resources = JsonConvert.DeserializeObject<AppearanceResources>(dto.Resources);
    }
}
