/*
 * Time flex field that stores a parsed DateTime and displays it as hours and minutes.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

[DataContract]
public class FlexTime : FlexValue
{
    private const string FormatTime = "HH:mm";
    private const string KeyTimeStamp = "ts";

    /// <summary>
    /// Public and serialized as "ts"; the Timestamp property reads and writes this same field.
    /// </summary>
    [DataMember(Name = KeyTimeStamp)] public bool _ts;

    /// <summary>
    /// Unlike the other flex fields shown, mandatory defaults to true here, and the ts flag also
    /// defaults to true.
    /// </summary>
    public FlexTime(string id, string name = "", bool mandatory = true, bool lockFlex = false, bool ts = true)
        : base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Time);
        _ts = ts;
    }

    public bool Timestamp { get => _ts; set => _ts = value; }

    public override FlexType GetFlexType()
    {
        return FlexType.Time;
    }

    public override void SetValueFromString(string str = null)
    {
        DateTime settingDate;
        try
        {
            // Parses with the current culture, and a null string yields DateTime.MinValue. Text
            // that does not parse is printed and rethrown, leaving Value unchanged.
            settingDate = Convert.ToDateTime(str);
        }
        catch (FormatException)
        {
            Console.WriteLine("'{0}' is not in the proper format.", str);
            throw;
        }

        Value = settingDate;
    }

    public override string ToString()
    {
        if (Value == null) return string.Empty;

        // Value must hold a DateTime for the cast to work. "HH:mm" gives 24-hour output such as
        // "14:05", and the en-GB culture supplies ':' as the time separator.
        return ((DateTime)Value).ToString(FormatTime, CultureInfo.GetCultureInfo("en-GB"));
    }
}
