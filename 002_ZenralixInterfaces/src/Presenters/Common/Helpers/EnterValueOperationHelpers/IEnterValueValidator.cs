/*
 * Validates raw text input for a field. Each check returns a Tuple where Item1 is the pass flag
 * and Item2 a message. Bounds arrive as strings, and float and integer checks also take the field
 * subtype.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers
{
    public interface IEnterValueValidator
    {
        Tuple<bool, string> CheckTextValue(string value, int maxLength);
        Tuple<bool, string> CheckFloatValue(string value, string minValue, string maxValue, CustomFieldFloatType subType);
        Tuple<bool, string> CheckIntegerValue(string value, string minValue, string maxValue, CustomFieldIntegerType subType);
    }
}
