/*
 * Checks entered text, decimal and integer values. Each check returns a Tuple whose first item
 * says whether the value is accepted and whose second holds a localized message, empty on success.
 * The numeric checks accept an empty value, parse the input with a string extension, then pick
 * inclusive bounds: the given min and max strings when they parse, otherwise defaults from
 * FieldBoundaryValues or, for big integers, the remote settings. The private CheckFloatValue and
 * CheckIntValue then compare against those bounds. Through GetCoEngine, remote settings also
 * decide whether decimal values use one shared range or a range per subtype.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;

namespace Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers
{
    public class EnterValueValidator : IEnterValueValidator
    {
        private readonly IL10NProvider _l10NProvider;
        private readonly IRemoteSettingsController _remoteSettingsController;

        public EnterValueValidator(IL10NProvider l10NProvider, IRemoteSettingsController remoteSettingsController)
        {
            _l10NProvider = l10NProvider;
            _remoteSettingsController = remoteSettingsController;
        }

        /// <summary>
        /// A null or empty value and a maxLength of 0 both pass. For example, "hello" with
        /// maxLength 3 fails because 5 &gt; 3, and the message reports 3.
        /// </summary>
        public Tuple<bool, string> CheckTextValue(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || maxLength == 0 || value.Length <= maxLength)
            {
                return Tuple.Create(true, string.Empty);
            }

            string eMessage = string.Format(_l10NProvider.GetStringFor("max_line_length", "Maximum line length ({0}) has exceeded. Please enter a valid value"), maxLength);
            return Tuple.Create(false, eMessage);
        }

        /// <summary>
        /// An empty value passes. Otherwise the value must convert to decimal through ToDecimal,
        /// where a non-empty convertMessage means the conversion failed.
        /// </summary>
        public Tuple<bool, string> CheckFloatValue(string value, string minValue, string maxValue, CustomFieldFloatType subType)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Tuple.Create(true, string.Empty);
            }

            decimal decimalValue = value.ToDecimal(out string convertMessage);
            if (!string.IsNullOrEmpty(convertMessage))
            {
                string eMessage = _l10NProvider.GetStringFor("invalid_entered_value", "The value entered is invalid. Please enter a valid value");
                return Tuple.Create(false, eMessage);
            }

            // An engine setting of 2 or more ignores subType and falls back to FloatMin and
            // FloatMax. When GetCoEngine fails it returns 1, so the per-subtype switch below is
            // used instead.
            if (GetCoEngine() >= 2)
            {
                // decimal.TryParse without a culture argument uses the current culture, so the
                // same bound string can parse differently or fail depending on the device's
                // culture.
                if (!decimal.TryParse(minValue, out var decimalMin))
                {
                    decimalMin = FieldBoundaryValues.FloatMin;
                }

                if (!decimal.TryParse(maxValue, out var decimalMax))
                {
                    decimalMax = FieldBoundaryValues.FloatMax;
                }

                return CheckFloatValue(decimalValue, decimalMin, decimalMax);
            }

            switch (subType)
            {
                case CustomFieldFloatType.Decimal:
                    // Decimal and Single both parse their bounds as double and differ only in
                    // their fallback pairs: DecimalMin/DecimalMax versus SingleMin/SingleMax.
                    if (!double.TryParse(minValue, out var dMin))
                    {
                        dMin = FieldBoundaryValues.DecimalMin;
                    }

                    if (!double.TryParse(maxValue, out var dMax))
                    {
                        dMax = FieldBoundaryValues.DecimalMax;
                    }

                    // The double bounds become decimal here; a bound outside decimal range is
                    // clamped to it.
                    return CheckFloatValue(decimalValue, ToDecimalBound(dMin, decimal.MinValue), ToDecimalBound(dMax, decimal.MaxValue));

                case CustomFieldFloatType.Single:
                    if (!double.TryParse(minValue, out double min))
                    {
                        min = FieldBoundaryValues.SingleMin;
                    }

                    if (!double.TryParse(maxValue, out double max))
                    {
                        max = FieldBoundaryValues.SingleMax;
                    }

                    return CheckFloatValue(decimalValue, ToDecimalBound(min, decimal.MinValue), ToDecimalBound(max, decimal.MaxValue));

                // Double parses its bounds straight to decimal, so no clamping is needed; its
                // fallbacks are DoubleMin and DoubleMax.
                case CustomFieldFloatType.Double:
                    if (!decimal.TryParse(minValue, out var fMin))
                    {
                        fMin = FieldBoundaryValues.DoubleMin;
                    }

                    if (!decimal.TryParse(maxValue, out var fMax))
                    {
                        fMax = FieldBoundaryValues.DoubleMax;
                    }

                    return CheckFloatValue(decimalValue, fMin, fMax);
            }

            // A subtype the switch does not handle is accepted without a range check.
            return Tuple.Create(true, string.Empty);
        }

        /// <summary>
        /// An empty value passes. Otherwise it must convert to long through ToLong, where a
        /// non-empty convertMessage means failure, before a subtype-specific range is chosen.
        /// </summary>
        public Tuple<bool, string> CheckIntegerValue(string value, string minValue, string maxValue, CustomFieldIntegerType subType)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Tuple.Create(true, string.Empty);
            }

            long longValue = value.ToLong(out string convertMessage);
            
            if (!string.IsNullOrEmpty(convertMessage))
            {
                string eMessage = _l10NProvider.GetStringFor("invalid_entered_value", "The value entered is invalid. Please enter a valid value");
                return Tuple.Create(false, eMessage);
            }

            switch (subType)
            {
                case CustomFieldIntegerType.Byte:
                    // byte.TryParse fails on a negative or over-255 bound, so a min of "-5" falls
                    // back to ByteMin 0. With no bounds given, a value of 300 fails as greater
                    // than 255.
                    if (!byte.TryParse(minValue, out var byteMin))
                    {
                        byteMin = FieldBoundaryValues.ByteMin;
                    }

                    if (!byte.TryParse(maxValue, out var byteMax))
                    {
                        byteMax = FieldBoundaryValues.ByteMax;
                    }

                    return CheckIntValue(longValue, byteMin, byteMax);

                case CustomFieldIntegerType.Short:
                    // Bounds parse as int, so a bound outside ShortMin..ShortMax still parses and
                    // is used as given.
                    if (!int.TryParse(minValue, out int shortMin))
                    {
                        shortMin = FieldBoundaryValues.ShortMin;
                    }

                    if (!int.TryParse(maxValue, out int shortMax))
                    {
                        shortMax = FieldBoundaryValues.ShortMax;
                    }

                    return CheckIntValue(longValue, shortMin, shortMax);

                // Integer and Long share the LongMin and LongMax fallbacks.
                case CustomFieldIntegerType.Integer:
                case CustomFieldIntegerType.Long:
                    if (!long.TryParse(minValue, out var longMin))
                    {
                        longMin = FieldBoundaryValues.LongMin;
                    }

                    if (!long.TryParse(maxValue, out var longMax))
                    {
                        longMax = FieldBoundaryValues.LongMax;
                    }

                    return CheckIntValue(longValue, longMin, longMax);

                case CustomFieldIntegerType.BigInt:
                    // Unparsable bounds come from the remote settings range, and each lookup calls
                    // GetRemoteSettings again.
                    if (!long.TryParse(minValue, out var min))
                    {
                        min = BigintMinValue();
                    }

                    if (!long.TryParse(maxValue, out var max))
                    {
                        max = BigintMaxValue();
                    }

                    return CheckIntValue(longValue, min, max);
            }

            // Any other subtype is accepted without a range check.
            return Tuple.Create(true, string.Empty);
        }

        /// <summary>
        /// Reads CoEngine from the remote settings. Any exception, including one from a null
        /// settings object, yields 1, which sends decimal checks through the per-subtype switch.
        /// </summary>
        private float GetCoEngine()
        {
            try
            {
                var remoteSettings = _remoteSettingsController.GetRemoteSettings();
                return remoteSettings.CoEngine;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Both bounds are inclusive and min is tested first, and the message quotes the bound that
        /// was crossed. For example, 5.5 against a min of 6 fails with a message naming 6.
        /// </summary>
        private Tuple<bool, string> CheckFloatValue(decimal decimalValue, decimal min, decimal max)
        {
            if (decimalValue < min)
            {
                string eMessage = string.Format(_l10NProvider.GetStringFor("value_less_than", "The value is less than it's \"min\" option {0}"), min);
                return Tuple.Create(false, eMessage);
            }

            if (decimalValue > max)
            {
                string eMessage = string.Format(_l10NProvider.GetStringFor("value_greater_than", "The value is greater than it's \"max\" option {0}"), max);
                return Tuple.Create(false, eMessage);
            }

            return Tuple.Create(true, string.Empty);
        }

        /// <summary>
        /// Converts a double bound to decimal without overflow. NaN yields nanBound, which callers
        /// pass as decimal.MinValue for min and decimal.MaxValue for max, so NaN imposes no limit.
        /// Values at or beyond the decimal range, infinities included, clamp to its ends, because
        /// Convert.ToDecimal throws OverflowException outside that range.
        /// </summary>
        private static decimal ToDecimalBound(double bound, decimal nanBound)
        {
            if (double.IsNaN(bound))
            {
                return nanBound;
            }

            if (bound >= (double)decimal.MaxValue)
            {
                return decimal.MaxValue;
            }

            if (bound <= (double)decimal.MinValue)
            {
                return decimal.MinValue;
            }

            return Convert.ToDecimal(bound);
        }

        /// <summary>
        /// The same inclusive comparison as CheckFloatValue, on long values. For example, -40000
        /// with the Short fallbacks fails as less than -32768.
        /// </summary>
        private Tuple<bool, string> CheckIntValue(long longValue, long min, long max)
        {
            if (longValue < min)
            {
                string eMessage = string.Format(_l10NProvider.GetStringFor("value_less_than", "The value is less than it's \"min\" option {0}"), min);
                return Tuple.Create(false, eMessage);
            }

            if (longValue > max)
            {
                string eMessage = string.Format(_l10NProvider.GetStringFor("value_greater_than", "The value is greater than it's \"max\" option {0}"), max);
                return Tuple.Create(false, eMessage);
            }

            return Tuple.Create(true, string.Empty);
        }

        /// <summary>
        /// Uses the first entry of the remote Integer range only when that range has exactly two
        /// entries. Otherwise, or if any step of the chain is null, it returns long.MinValue.
        /// Exceptions from GetRemoteSettings are not caught here.
        /// </summary>
        private long BigintMinValue()
        {
            if (_remoteSettingsController.GetRemoteSettings()?.VarTypes?.Integer?.Range?.Count == 2)
            {
                return _remoteSettingsController.GetRemoteSettings().VarTypes.Integer.Range[0];
            }

            return long.MinValue;
        }

        /// <summary>
        /// Mirrors BigintMinValue, returning the second range entry or long.MaxValue.
        /// </summary>
        private long BigintMaxValue()
        {
            if (_remoteSettingsController.GetRemoteSettings()?.VarTypes?.Integer?.Range?.Count == 2)
            {
                return _remoteSettingsController.GetRemoteSettings().VarTypes.Integer.Range[1];
            }

            return long.MaxValue;
        }
    }
}
