/*
 * Checks text, float and integer input. Each check returns a pass flag paired with a string; float
 * and integer bounds arrive as strings along with a subtype.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Fields.Helpers;

public interface IFieldValueValidator
{
   Tuple<bool,string> CheckTextValue(string value,int maxLength);

   Tuple<bool,string> CheckFloatValue(string value,string minValue,
      string                               maxValue,CustomFieldFloatType subType);

   Tuple<bool,string> CheckIntegerValue(string value,string minValue,
      string                                 maxValue,CustomFieldIntegerType subType);
}
