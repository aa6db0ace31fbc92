/*
 * Numeric flex field that carries min and max bounds and a floating-point flag, and parses user
 * text into a double Value. A parse failure is logged and sets the value to zero.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

[DataContract]
public class FlexNumeric : FlexValue
{
    private const string KeyMinimumValue = "min_value";
    private const string KeyMaximumValue = "max_value";
    private const string KeyFloatPoint = "fp";

    [DataMember(Name = KeyMinimumValue)] private float _minimum;
    [DataMember(Name = KeyMaximumValue)] private float _maximum;
    [DataMember(Name = KeyFloatPoint)] private bool _isFloatPoint;

    /// <summary>
    /// The default bounds are long.MinValue and long.MaxValue converted to float. The type string
    /// is set to "Numeric" through FlexTypeString.
    /// </summary>
    public FlexNumeric(string id, string name = "", bool mandatory = false, bool lockFlex = false,
        float minimum = long.MinValue, float maximum = long.MaxValue, bool isFloating = false)
        : base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Numeric);
        _minimum = minimum;
        _maximum = maximum;
        _isFloatPoint = isFloating;
    }

    public float Minimum => _minimum;

    public float Maximum => _maximum;

    public bool IsFloatPoint => _isFloatPoint;

    public override FlexType GetFlexType()
    {
        return FlexType.Numeric;
    }

    public override void SetValueFromString(string str)
    {
        // Null or empty input leaves the previous Value untouched.
        if (string.IsNullOrEmpty(str))
            return;

        try
        {
            // Commas become dots, so "3,5" parses as 3.5, but "1,234.5" becomes "1.234.5", which
            // fails to parse and sets 0.
            Value = double.Parse(str.Replace(',', '.'), CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            var errorMessage = $"FormatException => Not parse to double str = [{str}]";
            Logger.Error($"{errorMessage} => {ex.Message} {ex.StackTrace}", ex);
            Value = 0d;
        }
    }

    public override string ToString()
    {
        // Formats with the invariant culture, so 3.5 prints as "3.5"; a null Value prints as an
        // empty string.
        return string.Format(CultureInfo.InvariantCulture, "{0}", Value);
    }

    /// <summary>
    /// Static logger shared by all instances and used only in the parse-failure path.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<FlexNumeric>();
}
