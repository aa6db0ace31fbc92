/*
 * Styles an action's hot button with a text colour, an icon and a bold flag. The icon arrives as a
 * string under "icon". After deserialization a fixed switch maps it to CustomActionIcon, and
 * before serialization the string is rebuilt from the enum with GetDescription. Every property
 * setter throws InvalidOperationException.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
  [DataContract]
  public class HotButtonOptions
  {
    private const string KeyTextColor = "text_color";
    private const string KeyIcon = "icon";
    private const string KeyBold = "bold";

    #region RestMembers

    /// <summary>
    /// Kept as the raw string from the JSON; no colour parsing happens here.
    /// </summary>
    [DataMember(Name = KeyTextColor)]
    protected string _textColor;

    /// <summary>
    /// Only _iconStr is serialized; _icon is derived from it and holds its default value until the
    /// deserialization callback runs.
    /// </summary>
    [DataMember(Name = KeyIcon)]
    private string _iconStr;
    protected CustomActionIcon _icon;

    [DataMember(Name = KeyBold)]
    protected bool _isBold;

    #endregion

    #region Properties

    public string TextColor
    {
      get { return _textColor; }
      set { throw new InvalidOperationException(); }
    }

    public CustomActionIcon Icon
    {
      get { return _icon; }
      set { throw new InvalidOperationException(); }
    }

    public bool IsBold
    {
      get { return _isBold; }
      set { throw new InvalidOperationException(); }
    }

    #endregion

    /// <summary>
    /// Maps 24 known icon names to enum members. The match is exact and case-sensitive, so
    /// "map_pin" gives MapPin, but "Map_Pin", null or any unlisted name gives None. A new icon
    /// needs its own case here, because this class does not use GetValueFromDescription the way
    /// CustomAction does.
    /// </summary>
    [OnDeserialized]
    private void OnDeserializing(StreamingContext context)
    {
      switch (_iconStr)
      {
        case "pencil": _icon = CustomActionIcon.Pencil; break;
        case "check": _icon = CustomActionIcon.Check; break;
        case "close": _icon = CustomActionIcon.Close; break;
        case "file": _icon = CustomActionIcon.File; break;
        case "filter": _icon = CustomActionIcon.Filter; break;
        case "link": _icon = CustomActionIcon.Link; break;
        case "map_pin": _icon = CustomActionIcon.MapPin; break;
        case "map_route": _icon = CustomActionIcon.MapRoute; break;
        case "create": _icon = CustomActionIcon.Create; break;
        case "send": _icon = CustomActionIcon.Send; break;
        case "timer": _icon = CustomActionIcon.Timer; break;
        case "repair": _icon = CustomActionIcon.Repair; break;
        case "sync": _icon = CustomActionIcon.Sync; break;
        case "next": _icon = CustomActionIcon.Next; break;
        case "back": _icon = CustomActionIcon.Back; break;
        case "user": _icon = CustomActionIcon.User; break;
        case "save": _icon = CustomActionIcon.Save; break;
        case "form": _icon = CustomActionIcon.Form; break;
        case "alarm": _icon = CustomActionIcon.Alarm; break;
        case "inventory": _icon = CustomActionIcon.Inventory; break;
        case "tag": _icon = CustomActionIcon.Tag; break;
        case "delete": _icon = CustomActionIcon.Delete; break;
        case "settings": _icon = CustomActionIcon.Settings; break;
        case "attachment": _icon = CustomActionIcon.Attachment; break;
        default: _icon = CustomActionIcon.None; break;
      }
    }

    /// <summary>
    /// A null description is written as an empty string, which the switch above reads back as None.
    /// </summary>
    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
      _iconStr = _icon.GetDescription() ?? string.Empty;
    }
  }
}
