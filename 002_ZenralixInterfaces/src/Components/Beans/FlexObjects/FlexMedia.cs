/*
 * Media element whose Value is the given string, stored as-is, with a separate Data object kept
 * apart from Value.
 */
using System;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Носитель информации - медиа
public class FlexMedia : FlexValue
{
    public FlexMedia(string id, string name = "", bool mandatory = false, bool lockFlex = false)
        : base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Media);
    }

    private object _mediaDate;

    public override FlexType GetFlexType()
    {
        return FlexType.Media;
    }

    public override void SetValueFromString(string str)
    {
        Value = str;
    }

    public override bool IsEmpty()
    {
        // Empty when the value is null or converts to an empty string, for example after
        // SetValueFromString("").
        return _value == null || string.IsNullOrEmpty(Convert.ToString(_value));
    }

    public object Data
    {
        get => _mediaDate;
        set => _mediaDate = value;
    }
}
