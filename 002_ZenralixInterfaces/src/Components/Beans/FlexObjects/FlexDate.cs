/*
 * Date element that stores only the date part of a parsed DateTime and prints it in the en-GB long
 * date pattern. It is mandatory unless the caller says otherwise.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Хранит объект типа DateTime
[DataContract]
public class FlexDate : FlexValue
{
    /// <summary>
    /// "D" is the long date pattern of the culture passed to ToString.
    /// </summary>
    private const string FormatDate = "D";

    public FlexDate(string id, string name = "", bool mandatory = true, bool lockFlex = false)
        : base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Date);
    }

    public override FlexType GetFlexType()
    {
        return FlexType.Date;
    }

    public override void SetValueFromString(string str)
    {
        DateTime date;
        try
        {
            // Convert.ToDateTime parses with the current culture. A null string gives
            // DateTime.MinValue rather than an exception.
            date = Convert.ToDateTime(str);
        }
        catch (Exception e)
        {
            // Every parse failure is rethrown as FormatException, carrying the input text and the
            // original exception.
            throw new FormatException(str + " is not in the proper format.", e);
        }

        // Dropping the time of day means input that includes a time is stored as midnight of that
        // day.
        Value = date.Date;
    }

    public override string ToString()
    {
        if (Value == null)
        {
            return string.Empty;
        }

        return ((DateTime)Value).ToString(FormatDate, CultureInfo.GetCultureInfo("en-GB"));
    }
}
