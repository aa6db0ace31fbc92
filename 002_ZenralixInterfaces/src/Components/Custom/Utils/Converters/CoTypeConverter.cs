/*
 * Converts loosely typed field values into the shape each custom field type expects, and back into
 * strings. ConvertBy turns the input into a string, maps empty input to null for most types, and
 * parses it by field type with extension helpers; any exception is logged and the raw input is
 * returned. Stringify formats doubles with en-GB culture, dates with the project format, and
 * arrays as comma-joined text, recursing into object arrays.
 */
using System;
using System.Globalization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Interfaces.Components.Custom.Utils.Converters
{
    public class CoTypeConverter
    {
        #region Logs

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CoTypeConverter>();

        #endregion

        public static object ConvertBy(
            object inputValue,
            CustomFieldType type,
            object subType,
            bool isMultiselect
            )
        {
            // Null input gives a null string, which the empty check below treats as empty; an
            // input of 5 becomes "5".
            var strInputValue = inputValue?.ToString();

            var isInputValueEmpty = string.IsNullOrEmpty(strInputValue);

            // A parse error in any branch lands in the catch, which returns the unconverted input
            // instead of throwing.
            try
            {
                switch (type)
                {
                    case CustomFieldType.Boolean:
                        return isInputValueEmpty ? null : strInputValue.ToBoolean();
                    case CustomFieldType.Text:
                        return isInputValueEmpty ? null : strInputValue;
                    case CustomFieldType.Integer:
                    // Reference values go through the same numeric parsing as Integer.
                    case CustomFieldType.Reference:
                        return isInputValueEmpty ? null : strInputValue.ToNumeric();
                    case CustomFieldType.ReferenceToList:
                        return isInputValueEmpty ? null : strInputValue.ToNumericArray();
                    case CustomFieldType.Float:
                        return isInputValueEmpty ? null : strInputValue.ToDouble();
                    case CustomFieldType.DateTime:
                        return isInputValueEmpty ? null : strInputValue.ToDateTime();
                    case CustomFieldType.Enum:
                        // A multiselect enum with empty input continues past this check and is
                        // handled by the array conversion below.
                        if (isInputValueEmpty && !isMultiselect)
                            return null;

                        // subType may arrive as the enum itself or as any object whose string form
                        // parses as a byte, so "1" becomes (CustomFieldArrayType)1; anything else
                        // falls back to StringValue.
                        CustomFieldArrayType enumSubType = subType switch
                        {
                            CustomFieldArrayType enumFromObject => enumFromObject,
                            _ when subType != null && byte.TryParse(subType.ToString(), out var byteValue)
                                => (CustomFieldArrayType)byteValue,
                            _ => CustomFieldArrayType.StringValue
                        };

                        // Repeats the match conditions above so that only the fallback case is
                        // logged.
                        if (subType is not CustomFieldArrayType
                            && (subType == null || !byte.TryParse(subType.ToString(), out _)))
                        {
                            Logger.Error($"Invalid subType for Enum field: '{subType}', defaulting to StringValue");
                        }

                        // NumericValue parses to a number or a numeric array; every other subtype
                        // keeps the string or splits it into a string array. The null-conditional
                        // calls yield null when the input was null.
                        return enumSubType switch
                        {
                            CustomFieldArrayType.NumericValue => !isMultiselect
                                ? (object)strInputValue?.ToNumeric()
                                : strInputValue?.ToNumericArray(),
                            _ => !isMultiselect
                                ? (object)strInputValue
                                : strInputValue?.ToStringArray()
                        };
                    case CustomFieldType.Signature:
                        // Signature returns the original object, not its string form.
                        return isInputValueEmpty ? null : inputValue;
                    default:
                        // Every other field type passes the input through unchanged.
                        return inputValue ?? null;
                }
            }
            catch (Exception e)
            {
                var message = $"{e.Message} {e.StackTrace}, for "
                              + $"[[type = '{type.GetDescription()}', inputValue = '{inputValue}']]";
                Logger.Error(message, e);

                // Callers receive the raw value after a failed parse, so they must accept an
                // unconverted type.
                return inputValue;
            }
        }

        /// <summary>
        /// type and fieldSubType are only forwarded into the recursive calls; the output depends on
        /// the runtime type of value.
        /// </summary>
        public static string Stringify(CustomFieldType type, object value, object fieldSubType)
        {
            // en-GB culture gives a period as the decimal separator, so 1.5 is written "1.5", not
            // "1,5".
            CultureInfo culture = CultureInfo.GetCultureInfo("en-GB");
            return value switch
            {
                double doubleValue => doubleValue.ToString(culture),
                DateTime dateTimeValue => dateTimeValue.ToZenralixFormatString(),
                int[] intArray => string.Join(",", intArray),
                string[] stringArrayValue => string.Join(",", stringArrayValue),
                object[] objectArrayValue => string.Join(",", Array.ConvertAll(objectArrayValue, element => Stringify(type, element, fieldSubType))),
                _ => value?.ToString()
            };
        }
    }
}
