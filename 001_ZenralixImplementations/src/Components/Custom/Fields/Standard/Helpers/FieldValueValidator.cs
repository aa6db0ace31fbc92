/*
 * Checks text, floating-point and integer field input and returns a pair: a validity flag and a
 * localized error message, which is empty when the value is valid. Each public check treats null
 * or empty input as valid. It then parses the value and compares it against min and max bounds. A
 * bound that doesn't parse falls back to a default chosen by the field subtype. Float checks skip
 * the subtype defaults when the remote settings report a CoEngine of 2.0 or more, and big-integer
 * defaults can come from the remote settings' integer range.
 */
using System;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Helpers
{
public class FieldValueValidator : IFieldValueValidator
{
private readonly IL10NProvider _l10NProvider;
private readonly IRemoteSettingsController _remoteSettingsController;

public FieldValueValidator(IL10NProvider l10NProvider, IRemoteSettingsController remoteSettingsController)
{
_l10NProvider = l10NProvider;
_remoteSettingsController = remoteSettingsController;
}

/// <summary>
/// A maxLength of 0 turns the limit off. For example, maxLength 5 with "abcdef" (6 characters)
/// fails, and the message names 5.
/// </summary>
public Tuple<bool, string> CheckTextValue(string value, int maxLength)
{
if (string.IsNullOrEmpty(value)) return Tuple.Create(true, string.Empty);
if (maxLength == 0 || value.Length <= maxLength) return Tuple.Create(true, string.Empty);

var message = string.Format(
_l10NProvider.GetStringFor("max_line_length",
"Maximum line length ({0}) has exceeded. Please enter a valid value"),
maxLength);
return Tuple.Create(false, message);
}

public Tuple<bool, string> CheckFloatValue(string value, string minValue, string maxValue,
CustomFieldFloatType subType)
{
if (string.IsNullOrEmpty(value)) return Tuple.Create(true, string.Empty);

// A parse failure shows up as a non-empty errorMessage, not as an exception, and it rejects the
// input before any bound is read.
var doubleValue = value.ToDouble(out var errorMessage);
if (!string.IsNullOrEmpty(errorMessage))
{
var message = _l10NProvider.GetStringFor("invalid_entered_value",
"The value entered is invalid. Please enter a valid value");
return Tuple.Create(false, message);
}

// At CoEngine 2.0 or higher the subtype is ignored. Bounds that don't parse fall back to
// long.MinValue / 10000 and long.MaxValue / 1000, which are divided as longs before they widen to
// double.
if (GetCoEngine() >= 2.0f)
{
if (!double.TryParse(minValue, out var cMin)) cMin = long.MinValue / 10000;
if (!double.TryParse(maxValue, out var cMax)) cMax = long.MaxValue / 1000;

return CheckFloatValue(doubleValue, cMin, cMax);
}

// Bounds parse with double.TryParse under the current culture. An unknown subtype accepts any
// value that parsed.
switch (subType)
{
case CustomFieldFloatType.Real:
if (!double.TryParse(minValue, out var fMin)) fMin = -99999999.99;
if (!double.TryParse(maxValue, out var fMax)) fMax = 99999999.99;

return CheckFloatValue(doubleValue, fMin, fMax);
case CustomFieldFloatType.Integer:
if (!double.TryParse(minValue, out var iMin)) iMin = int.MinValue;
if (!double.TryParse(maxValue, out var iMax)) iMax = int.MaxValue;

return CheckFloatValue(doubleValue, iMin, iMax);
case CustomFieldFloatType.BigInteger:
if (!double.TryParse(minValue, out var bMin)) bMin = long.MinValue;
if (!double.TryParse(maxValue, out var bMax)) bMax = long.MaxValue;

return CheckFloatValue(doubleValue, bMin, bMax);
default:
return Tuple.Create(true, string.Empty);
}
}

public Tuple<bool, string> CheckIntegerValue(string value, string minValue, string maxValue,
CustomFieldIntegerType subType)
{
if (string.IsNullOrEmpty(value)) return Tuple.Create(true, string.Empty);

var longValue = value.ToLong(out var errorMessage);
if (!string.IsNullOrEmpty(errorMessage))
{
var message = _l10NProvider.GetStringFor("invalid_entered_value",
"The value entered is invalid. Please enter a valid value");
return Tuple.Create(false, message);
}

switch (subType)
{
case CustomFieldIntegerType.Byte:
// Byte bounds must parse as byte, so a negative bound such as "-5" falls back to 0, and "300"
// falls back to 255.
if (!byte.TryParse(minValue, out var bMin)) bMin = byte.MinValue;
if (!byte.TryParse(maxValue, out var bMax)) bMax = byte.MaxValue;

return CheckIntValue(longValue, bMin, bMax);
case CustomFieldIntegerType.SmallInteger:
// Parsing as int means a stated bound such as "40000" is kept even though it lies outside the
// short range.
if (!int.TryParse(minValue, out var sMin)) sMin = short.MinValue;
if (!int.TryParse(maxValue, out var sMax)) sMax = short.MaxValue;

return CheckIntValue(longValue, sMin, sMax);
case CustomFieldIntegerType.Integer:
if (!long.TryParse(minValue, out var iMin)) iMin = int.MinValue;
if (!long.TryParse(maxValue, out var iMax)) iMax = int.MaxValue;

return CheckIntValue(longValue, iMin, iMax);
case CustomFieldIntegerType.BigInteger:
// When the remote settings hold a two-element integer range, the defaults come from that range
// instead of the long limits.
if (!long.TryParse(minValue, out var bigMin)) bigMin = BigintMinValue();
if (!long.TryParse(maxValue, out var bigMax)) bigMax = BigintMaxValue();

return CheckIntValue(longValue, bigMin, bigMax);
default:
return Tuple.Create(true, string.Empty);
}
}

/// <summary>
/// Any exception while reading the remote settings, including one from a null settings object,
/// gives 1.0, which sends float checks down the subtype path.
/// </summary>
private float GetCoEngine()
{
try
{
return _remoteSettingsController.GetRemoteSettings().CoEngine;
}
catch (Exception)
{
return 1.0f;
}
}

/// <summary>
/// The lower bound is checked first, so a value is reported against min before max. A value equal
/// to a bound passes.
/// </summary>
private Tuple<bool, string> CheckFloatValue(double doubleValue, double min, double max)
{
if (doubleValue < min)
{
var message = string.Format(
_l10NProvider.GetStringFor("value_less_than", "The value is less than it's \"min\" option {0}"), min);
return Tuple.Create(false, message);
}

if (doubleValue > max)
{
var message = string.Format(
_l10NProvider.GetStringFor("value_greater_than", "The value is greater than it's \"max\" option {0}"),
max);
return Tuple.Create(false, message);
}

return Tuple.Create(true, string.Empty);
}

/// <summary>
/// Works the same way as the double overload, but compares longs and formats the long bound into
/// the message.
/// </summary>
private Tuple<bool, string> CheckIntValue(long longValue, long min, long max)
{
if (longValue < min)
{
var message = string.Format(
_l10NProvider.GetStringFor("value_less_than", "The value is less than it's \"min\" option {0}"), min);
return Tuple.Create(false, message);
}

if (longValue > max)
{
var message = string.Format(
_l10NProvider.GetStringFor("value_greater_than", "The value is greater than it's \"max\" option {0}"),
max);
return Tuple.Create(false, message);
}

return Tuple.Create(true, string.Empty);
}

/// <summary>
/// Uses Range[0] only when the integer range has exactly two entries. A null anywhere in the chain,
/// or any other count, gives long.MinValue. For example, Range [-100, 100] gives -100. The settings
/// are fetched twice.
/// </summary>
private long BigintMinValue()
{
return _remoteSettingsController.GetRemoteSettings()?.VarTypes?.Integer?.Range?.Count != 2
? long.MinValue
: _remoteSettingsController.GetRemoteSettings().VarTypes.Integer.Range[0];
}

/// <summary>
/// Mirrors BigintMinValue but takes Range[1], and defaults to long.MaxValue.
/// </summary>
private long BigintMaxValue()
{
return _remoteSettingsController.GetRemoteSettings()?.VarTypes?.Integer?.Range?.Count != 2
? long.MaxValue
: _remoteSettingsController.GetRemoteSettings().VarTypes.Integer.Range[1];
}
}
}
