/*
 * Converts custom field values between raw script objects, stored strings and display text, and
 * validates entered values by field type. Public methods dispatch on CustomFieldType. Field
 * definitions come from the field cache by object id, and referenced instances come from the
 * instance controller. Unless `locally` is set, missing instances are synced in batches sized by a
 * remote setting. Enum and reference display text is built by private Construct* helpers that look
 * up option names or format a referenced instance with a display format. CalculateValue and
 * CheckValue wrap their unsafe counterparts, so an exception becomes a logged error plus a generic
 * invalid-value message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Extensions;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers
{
	public class FieldsCalculationHelper : IFieldsCalculationHelper
	{
		#region Fields

		/// <summary>
		/// Inclusive bounds per numeric subtype, used by CheckIntValue and CheckFloatValue. The
		/// Long integer subtype and the Single float subtype are both bounded by the 32-bit int
		/// range, Decimal by ±99999999.99, and Double by the 64-bit long range converted to double.
		/// </summary>
		private const long LongMin = int.MinValue;
		private const long LongMax = int.MaxValue;
		private const int ShortMin = short.MinValue;
		private const int ShortMax = short.MaxValue;
		private const byte ByteMin = byte.MinValue;
		private const byte ByteMax = byte.MaxValue;
		private const double DecimalMin = -99999999.99;
		private const double DecimalMax = 99999999.99;
		private const double SingleMin = int.MinValue;
		private const double SingleMax = int.MaxValue;
		private const double DoubleMin = long.MinValue;
		private const double DoubleMax = long.MaxValue;

		private readonly ICustomInstanceController _instanceController;
		/// <summary>
		/// Source of field definitions for an object id; every coId-based lookup in this class goes
		/// through GetFieldsBy on it.
		/// </summary>
		private readonly ICacheLogic _fieldCacheLogic;
		private readonly IRemoteSettingsController _remoteSettingsController;
		private readonly IL10NProvider _l10NProvider;

		public FieldsCalculationHelper(ICustomInstanceController instanceController,
			ICacheLogic fieldCacheLogic,
			IRemoteSettingsController remoteSettingsController,
			IL10NProvider l10NProvider)
		{
			_instanceController = instanceController;
			_fieldCacheLogic = fieldCacheLogic;
			_remoteSettingsController = remoteSettingsController;
			_l10NProvider = l10NProvider;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// With no dynamic parameter only val is used, so a null val yields an empty string.
		/// </summary>
		public string CalculateValueStr(ICustomField field, object val) => CalculateValueStr(field, val, null);

		/// <summary>
		/// Builds the stored string form for a field from val, or, when val is null, from the
		/// dynamic parameter's default values or Value text; val takes priority whenever both are
		/// given.
		/// </summary>
		public string CalculateValueStr(ICustomField field, object val, CustomDynamicParam dynParam)
		{
			// Past this guard a null val implies a non-null dynParam, which is what lets the
			// branches below dereference dynParam when val is missing.
			if (field == null || field.FieldType == CustomFieldType.Unknown || val == null && dynParam == null)
			{
				return string.Empty;
			}

			switch (field.FieldType)
			{
				case CustomFieldType.ReferenceToList:
				{
					if (val != null)
					{
						var valObjects = val as object[];
						// Non-array input is read as comma-separated text with empty entries
						// dropped, so "3,,7" becomes [3,7]; an object[] is converted element by
						// element, and non-numeric parts throw from Convert.ToInt32.
						var ints = valObjects == null
							? val.ToString().Split(new[] { "," },
								StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToArray()
							: valObjects.Select(Convert.ToInt32).ToArray();
						if (ints.Length == 0)
						{
							return string.Empty;
						}
						return string.Join(",", ints);
					}
					else if (dynParam.DefaultValues?.Count > 0)
					{
						// Default values give their ids joined by commas, e.g. ids 4 and 9 produce
						// "4,9".
						return string.Join(",",
							dynParam.DefaultValues.Select(x => x.Id)
								.ToArray());
					}
					return dynParam.Value ?? string.Empty;
				}
				case CustomFieldType.Reference:
				{
					if (val != null)
					{
						return val.ToString();
					}
					// Prefers the default value's id, then the raw Value text, then empty.
					return dynParam.DefaultValue?.Id.ToString() ?? dynParam.Value ?? string.Empty;
				}
				case CustomFieldType.GlobalReference:
				{
					if (val != null)
					{
						if (val is GlobalReferenceValue refVal)
						{
							// A typed GlobalReferenceValue is stored as its JSON serialization;
							// any other value is kept as its plain text.
							return JsonConvert.SerializeObject(refVal);
						}
						else
						{
							return val.ToString();
						}
					}
					else
					{
						if (dynParam.DefaultValue != null)
						{
							// Builds the same JSON shape as the typed branch above, from the
							// default value's CoId and Id.
							return  JsonConvert.SerializeObject(new GlobalReferenceValue(
								dynParam.DefaultValue.CoId,
								dynParam.DefaultValue.Id));
						}
						return dynParam.Value ?? string.Empty;										
					}
				}
				case CustomFieldType.Enum:
				{
					if (val != null)
					{
						object[] objects;

						if ((objects = val as object[]) == null)
						{
							// A single value is matched against option ids by its string form; an
							// id with no matching option yields null rather than an empty string.
							return (field as ICustomFieldArray)?.Options?.FirstOrDefault(x => x?.Id == $"{val}")?.Id;
						}
						var res = "[";
						const string resSeparator = ",";
						// Intersect keeps option order and drops duplicates, e.g. options a,b,c
						// with values [c,a,a] give "[a,c]"; values with no matching option are
						// dropped.
						var resEnd = (field as ICustomFieldArray)?.Options?.Select(x => x.Id)
							.Intersect(objects.Select(y => y.ToString())) ?? new string[] { };
						
						return res + string.Join(resSeparator, resEnd) + "]";
					}
					// single
					if (!dynParam.Value.ContainsAny("[", "]", ","))
					{
						// Value text containing no bracket or comma is treated as one option id.
						return (field as ICustomFieldArray)?.Options?.FirstOrDefault(x => x?.Id == dynParam.Value)?.Id;
					}
					// multiple
					var res1 = "[";
					const string resSeparator1 = ",";
					
					// Outer brackets are stripped and entries split on commas and trimmed, so "[ b
					// , a ]" yields b and a, which are then kept in option order.
					var resEnd1 = (field as ICustomFieldArray)?.Options?.Select(x => x.Id).Intersect(
						dynParam.Value.Trim('[', ']').Split(',').Select(y => y.Trim()));

					
					return res1 + String.Join(resSeparator1, resEnd1 ?? new string[] { }) + "]";
				}
				case CustomFieldType.Float:
				{
					// Only an actual double is formatted, with en-GB culture so the decimal
					// separator is a dot; anything else goes to default.
					if ((val ?? dynParam.Value) is double doubleVal)
					{
						return doubleVal.ToString(CultureInfo.GetCultureInfo("en-GB"));
					}
					goto default;
				}
				case CustomFieldType.Text:
				{
					// Strings pass through default unchanged; other objects are turned into text
					// with Stringify.
					if ((val ?? dynParam.Value) is string)
					{
						goto default;
					}
					return Stringify(val ?? dynParam.Value);
				}
				case CustomFieldType.DateTime:
				{
					// Date strings are parsed and reformatted: date-only fields use dd/MM/yyyy,
					// others yyyy-MM-dd HH:mm, both with en-GB culture; an empty string stays
					// empty.
					if ((val ?? dynParam.Value) is string stringObj)
					{
						if (!string.IsNullOrEmpty(stringObj))
						{
							return (field as ICustomFieldDateTime)?.OnlyDate == true ?
								stringObj.ToDateTime().ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB")) :
								stringObj.ToDateTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
						}
						return string.Empty;
					}
					if ((val ?? dynParam.Value) is DateTime date)
					{
						return (field as ICustomFieldDateTime)?.OnlyDate == true ?
							date.ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB")) :
							date.ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
					}
					// Any other value is first turned into text and then parsed with ToDateTime
					// before formatting.
					return (field as ICustomFieldDateTime)?.OnlyDate == true ? 
						$"{val ?? dynParam.Value}".ToDateTime().ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB")) :
						$"{val ?? dynParam.Value}".ToDateTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
				}
				default:
				{
					// The empty-string fallback makes a null val with a null Value count as a
					// string, so the result is "" rather than Stringify(null).
					if ((val ?? (object)dynParam.Value ?? string.Empty) is string)
					{
						return $"{val ?? dynParam.Value}";
					}
					return Stringify(val ?? dynParam.Value);
				}
			}
		}

		/// <summary>
		/// Produces user-facing text: enum ids become option names, and reference ids become
		/// formatted instance text. Setting `locally` stops missing referenced instances from being
		/// synced.
		/// </summary>
		public string CalculateVisibleValue(ICustomField field, object val, CustomDynamicParam dynParam = null, bool locally = false)
		{
			// A null dynParam counts as empty through the != false test. Unlike CalculateValueStr,
			// field is not null-checked here.
			if (val == null && dynParam?.IsNullOrEmpty() != false)
			{
				return string.Empty;
			}

			switch (field.FieldType)
			{
				case CustomFieldType.Enum:
				{
					return ConstructEnumVisibleValue(field, val ?? dynParam.Value);
				}
				case CustomFieldType.Reference:
				{
					return ConstructReferenceVisibleValue(field, val ?? dynParam.Value, locally);
				}
				case CustomFieldType.GlobalReference:
				{
					// Falls back to the default value's Name when there is no Value; a Name that
					// is not JSON is returned as-is by the helper's parse-failure path.
					return ConstructGlobalReferenceVisibleValue(field, val ?? dynParam.Value ?? dynParam.DefaultValue?.Name, locally);
				}
				case CustomFieldType.ReferenceToList:
				{
					return ConstructRtlVisibleValue(field, val ?? dynParam.Value, locally);
				}
				case CustomFieldType.Group:
				{
					// Group fields show the value, or else the default value's Text.
					return $"{val ?? dynParam.DefaultValue?.Text}";
				}
				case CustomFieldType.DateTime:
				{
					// Same formatting as CalculateValueStr, but there is no DateTime-object
					// branch; non-string values go through their text form.
					if ((val ?? dynParam.Value) is string stringObj)
					{
						if (!string.IsNullOrEmpty(stringObj))
						{
							return (field as ICustomFieldDateTime)?.OnlyDate == true ?
								stringObj.ToDateTime().ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB")) :
								stringObj.ToDateTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
						}
						return string.Empty;
					}
					return (field as ICustomFieldDateTime)?.OnlyDate == true ? 
						$"{val ?? dynParam.Value}".ToDateTime().ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB")) :
						$"{val ?? dynParam.Value}".ToDateTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
				}
				default:
					// The empty-string fallback treats a missing val and Value as text, giving "".
					if ((val ?? (object)dynParam.Value ?? string.Empty) is string)
					{
						return $"{val ?? dynParam.Value}";
					}
					return Stringify(val ?? dynParam.Value);
			}
		}

		/// <summary>
		/// Turns a dynamic parameter into a typed value for the field with this id in the cache of
		/// coId. When the field is missing or Unknown, or a case has nothing to convert, the raw
		/// Value string is returned.
		/// </summary>
		public object CalculateValueObj(int coId, int fieldId, CustomDynamicParam dynParam)
		{
			if (dynParam == null)
			{
				return null;
			}
			var fields = _fieldCacheLogic.GetFieldsBy(coId);
			var field = fields.FirstOrDefault(x => x.Id == fieldId);
			if (field == null || field.FieldType == CustomFieldType.Unknown)
			{
				return dynParam.Value;
			}
			switch (field.FieldType)
			{
				case CustomFieldType.ReferenceToList:
				{
					if (dynParam.DefaultValues?.Count > 0)
					{
						// Returns the ids of the default values as an array.
						return dynParam.DefaultValues.Select(x => x.Id).ToArray();
					}
					break;
				}
				case CustomFieldType.Reference:
				{
					if (dynParam.DefaultValue != null)
					{
						return dynParam.DefaultValue.Id;
					}
					break;
				}
				case CustomFieldType.GlobalReference:
				{
					if (dynParam.DefaultValue != null)
					{
						// Global references come back as JSON text, not as a GlobalReferenceValue
						// object.
						return JsonConvert.SerializeObject(new GlobalReferenceValue(
							dynParam.DefaultValue.CoId,
							dynParam.DefaultValue.Id));
					}
					break;
				}
				case CustomFieldType.Float:
				{
					if (!string.IsNullOrEmpty(dynParam.Value))
					{
						return dynParam.Value.ToDouble();
					}
					break;
				}
				case CustomFieldType.Integer:
				{
					if (!string.IsNullOrEmpty(dynParam.Value))
					{
						return dynParam.Value.ToNumeric();
					}
					break;
				}
				case CustomFieldType.Boolean:
				{
					if (!string.IsNullOrEmpty(dynParam.Value))
					{
						// Only "true" in any letter case gives true, e.g. "True" → true and "yes"
						// → false.
						return dynParam.Value.ToLower().Equals("true");
					}
					break;
				}
				case CustomFieldType.DateTime:
				{
					if (!string.IsNullOrEmpty(dynParam.Value))
					{
						return dynParam.Value.ToDateTime();
					}
					break;
				}
				case CustomFieldType.Enum:
				{
					if (!string.IsNullOrEmpty(dynParam.Value))
					{
						// Only integer-subtype enums are converted to a number; string-subtype
						// enums keep their text.
						if ((field as ICustomFieldArray)?.SubType == CustomFieldArrayType.Integer)
						{
							return dynParam.Value.ToNumeric();
						}
					}
					break;
				}
			}
			return dynParam.Value;
		}

		/// <summary>
		/// Convenience overload without script field data; a missing field then returns val as-is.
		/// </summary>
		public object CalculateValueObj(int coId, int fieldId, object val) => CalculateValueObj(coId, fieldId, val, null);

		/// <summary>
		/// Resolves the field by id; when it is not in the cache, val passes through with
		/// fieldData.value as fallback.
		/// </summary>
		public object CalculateValueObj(int coId, int fieldId, object val, IJsFieldData fieldData)
		{
			var fields = _fieldCacheLogic.GetFieldsBy(coId);
			var field = fields.FirstOrDefault(x => x.Id == fieldId);
			if (field == null)
			{
				return val ?? fieldData?.value;
			}
			return CalculateValueObj(field, val, fieldData);
		}

		/// <summary>
		/// Normalizes a value coming from script into the type stored for the field, using
		/// fieldData.value when val is null.
		/// </summary>
		public object CalculateValueObj(ICustomField field, object val, IJsFieldData fieldData)
		{
			// Once this guard passes, branches that read fieldData.value rely on fieldData being
			// non-null whenever val is null.
			if (val == null && fieldData == null)
			{
				return null;
			}
			switch (field.FieldType)
			{
				case CustomFieldType.Enum:
				{
					if (val == null)
					{
						return fieldData.value;
					}
					// Integer-subtype enums become one number for single-select and a number array
					// for multiselect; an object array is converted element by element.
					if (field is ICustomFieldArray { SubType: CustomFieldArrayType.Integer })
					{
						if (!(val is object?[] objects))
						{
							return field is ICustomFieldArray { Multiselect: false } ? val?.ToString().ToNumeric() : val?.ToString().ToNumericArray();
						}
						return objects.Select(Convert.ToInt32).ToArray();
					}
					else
					{
						if (!(val is object?[] objects))
						{
							// Anything not flagged multiselect keeps its text; multiselect text is
							// split with ToStringArray.
							return !(field is ICustomFieldArray { Multiselect: true }) ? val?.ToString() : val?.ToString().ToStringArray();
						}
						return objects.Select(Convert.ToString).ToArray();
					}
				}
				case CustomFieldType.ReferenceToList:
				{
					if (val != null)
					{
						// Only an object[] is read; any other non-null value gives an empty id
						// array.
						return (val as object[] ?? Array.Empty<object>()).Select(Convert.ToInt32).ToArray();
					}
					return fieldData.value;
				}
				case CustomFieldType.GlobalReference:
				{
					object result;
					if (val == null)
					{
						if (fieldData == null)
						{
							return null;
						}
						return fieldData.value;
					}

					// An already typed reference is returned unchanged.
					if (val is GlobalReferenceValue)
					{
						return val;
					}
					
					switch (val)
					{
						case string strVal:
							if (!string.IsNullOrEmpty(strVal))
							{
								try
								{
									// JSON text becomes a GlobalReferenceValue; malformed JSON
									// leaves the original string as the result, and empty strings
									// or other types are returned unchanged.
									result = JsonConvert.DeserializeObject<GlobalReferenceValue>(strVal);
								}
								catch (JsonException ex)
								{
									result = val;
								}
							}
							else
							{
								return val;
							}
							break;
						default:
							return val;
					}
					return result;
				}
					
				case CustomFieldType.Float:
				{
					// Only a double is returned as-is; other values go to default unchanged.
					if ((val ?? fieldData.value) is double doubleVal)
					{
						return doubleVal;
					}
					goto default;
				}
				case CustomFieldType.Text:
				{
					if ((val ?? fieldData.value) is string)
					{
						goto default;
					}
					return Stringify(val ?? fieldData.value);
				}
				case CustomFieldType.DateTime:
				{
					if ((val ?? fieldData.value) is string stringObj)
					{
						// Non-empty text is parsed and converted to local time; empty text yields
						// a null DateTime?.
						return !string.IsNullOrEmpty(stringObj) ? stringObj.ToDateTime().ToLocalTime() : (DateTime?)null;
					}
					goto default;
				}
				default:
				{
					return val ?? fieldData.value;
				}
			}
		}

		/// <summary>
		/// Counterpart of the dynParam overload for script field data. It adds Yes/No for booleans
		/// and en-GB formatting for doubles, and converts parsed dates to local time before
		/// formatting.
		/// </summary>
		public string CalculateVisibleValue(ICustomField field, object val, IJsFieldData fieldData, bool locally = false)
		{
			// Both a null fieldData and a null fieldData.value count as empty.
			if (val == null && (fieldData == null || fieldData.value == null))
			{
				return string.Empty;
			}

			switch (field.FieldType)
			{
				case CustomFieldType.Boolean:
				{
					if (string.IsNullOrEmpty($"{val ?? fieldData.value}"))
					{
						goto default;
					}
					// Any non-empty text other than "true" in any letter case shows as No, so "1"
					// shows No.
					if (!$"{val ?? fieldData.value}".ToLower().Equals("true"))
					{
						return "No";
					}
					return "Yes";
				}
				case CustomFieldType.Enum:
				{
					return ConstructEnumVisibleValue(field, val ?? fieldData.value);
				}
				case CustomFieldType.Reference:
				{
					return ConstructReferenceVisibleValue(field, val ?? fieldData.value, locally);
				}
				case CustomFieldType.GlobalReference:
				{
					return ConstructGlobalReferenceVisibleValue(field, val ?? fieldData.value, locally);
				}
				case CustomFieldType.ReferenceToList:
				{
					return ConstructRtlVisibleValue(field, val ?? fieldData.value, locally);
				}
				case CustomFieldType.Float:
				{
					if ((val ?? fieldData.value) is double doubleVal)
					{
						return doubleVal.ToString(CultureInfo.GetCultureInfo("en-GB"));
					}
					goto default;
				}
				case CustomFieldType.Text:
				{
					if ((val ?? fieldData.value) is string)
					{
						goto default;
					}
					return Stringify(val ?? fieldData.value);
				}
				case CustomFieldType.DateTime:
				{
					if ((val ?? fieldData.value) is string stringObj)
					{
						if (!string.IsNullOrEmpty(stringObj))
						{
							// Dates are shown in local time, unlike the dynParam overload, which
							// formats the parsed value directly.
							return (field as ICustomFieldDateTime)?.OnlyDate == true ?
								stringObj.ToDateTime().ToLocalTime().ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB")) :
								stringObj.ToDateTime().ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
						}
						return string.Empty;
					}
					goto default;
				}
				default:
				{
					if ((val ?? fieldData.value) is string)
					{
						return $"{val ?? fieldData.value}";
					}
					return Stringify(val ?? fieldData.value);
				}
			}
		}

		/// <summary>
		/// Validates and converts an entered value to its stored string. errorMsg stays null on
		/// success and is set on rejection. Any exception is logged and reported with the generic
		/// invalid-value message, and empty is returned.
		/// </summary>
		public string CalculateValue(ICustomField field, object val, out string errorMsg)
		{
			try
			{
				return CalculateValueUnsafe(field, val, out errorMsg);
			}
			catch (Exception ex)
			{
				Logger.Error($"Calculate value '{val}' for the field '{field.Alias}' throw {ex.Message} {ex.StackTrace}", ex);
				errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the subtype enum boxed as an object for enum, integer and float fields, and the
		/// display type for booleans; other types, or a field not implementing the matching
		/// interface, give null.
		/// </summary>
		public object GetSubType(ICustomField field)
		{
			switch (field.FieldType)
			{
				case CustomFieldType.Enum:
					return (field as ICustomFieldArray)?.SubType;
				case CustomFieldType.Integer:
					return (field as ICustomFieldInteger)?.SubType;
				case CustomFieldType.Float:
					return (field as ICustomFieldFloat)?.SubType;
				case CustomFieldType.Boolean:
					return (field as ICustomFieldBoolean)?.DisplayType;
				default:
					return null;
			}
		}

		/// <summary>
		/// The literal scripts "true" and "false" skip the JS engine; anything else goes to
		/// CalculateFunction. Only a result equal to true counts, so a null engine gives false.
		/// </summary>
		public bool CalculatesRequired(IJsEnvironment js, ICustomField field)
		{
			if ((field.RequiredScript ?? String.Empty).Equals("true"))
			{
				return true;
			}
			if ((field.RequiredScript ?? String.Empty).Equals("false"))
			{
				return false;
			}
			return js?.CalculateFunction(field.RequiredScript, false, false) == true;
		}

		/// <summary>
		/// Same literal shortcut and evaluation rule as CalculatesRequired, applied to
		/// HiddenScript.
		/// </summary>
		public bool CalculatesHidden(IJsEnvironment js, ICustomField field)
		{
			if ((field.HiddenScript ?? String.Empty).Equals("true"))
			{
				return true;
			}
			if ((field.HiddenScript ?? String.Empty).Equals("false"))
			{
				return false;
			}
			return js?.CalculateFunction(field.HiddenScript, false, false) == true;
		}

		/// <summary>
		/// Same literal shortcut and evaluation rule as CalculatesRequired, applied to
		/// ReadOnlyScript.
		/// </summary>
		public bool CalculatesReadOnly(IJsEnvironment js, ICustomField field)
		{
			if ((field.ReadOnlyScript ?? String.Empty).Equals("true"))
			{
				return true;
			}
			if ((field.ReadOnlyScript ?? String.Empty).Equals("false"))
			{
				return false;
			}
			return js?.CalculateFunction(field.ReadOnlyScript, false, false) == true;
		}

		/// <summary>
		/// Builds visible option wrappers for enum fields only; other types, or an enum with no
		/// options, give an empty array. Value is the string id for string-subtype fields and the
		/// integer id's text otherwise.
		/// </summary>
		public IOptionItemWrapper[] ConstructOptions(ICustomField field)
		{
			var optionItems = new List<IOptionItemWrapper>();
			if (field.FieldType == CustomFieldType.Enum)
			{
				(((field as ICustomFieldArray)?.Options) ?? new List<CustomFieldArrayItem>()).ToList().ForEach(item =>
				{
					optionItems.Add(new OptionItem
					{
						Name = item.Name,
						Value = (field as ICustomFieldArray)?.SubType == CustomFieldArrayType.String ?
							(item as CustomFieldArrayItemString)?.Id ?? string.Empty : (item as CustomFieldArrayItemInteger)?.Id.ToString(),
						IsVisible = true
					});
				});
			}

			return optionItems.ToArray();
		}
		
		/// <summary>
		/// Validation-only counterpart of CalculateValue, applying the same rules. Null or empty
		/// input is accepted, and any exception is logged and returns false.
		/// </summary>
		public bool CheckValue(ICustomField field, object val, out string errorMsg)
		{
			try
			{
				return CheckValueUnsafe(field, val, out errorMsg);
			}
			catch (Exception ex)
			{
				Logger.Error($"Calculate value '{val}' for the field '{field?.Alias}' throw {ex.Message} {ex.StackTrace}", ex);
				errorMsg = $"The value entered in the '{field?.Alias}' is invalid.";
				return false;
			}
		}
		
		/// <summary>
		/// Writes val into both value and visibleValue first; each type case may then replace one
		/// or both, and types without a case keep val in both. Field definitions are found by alias
		/// in the cache of coId.
		/// </summary>
		public void SetValue(int coId, IJsFieldData field, object val, bool locally = false)
		{
			field.value = val;
			field.visibleValue = val;

			switch (field.type)
			{
				case CustomFieldType.ReferenceToList:
				{
					if (!string.IsNullOrEmpty($"{val}"))
					{
						// Empty text skips the lookup and leaves visibleValue as the raw val.
						field.visibleValue = ConstructRtlVisibleValue(_fieldCacheLogic.GetFieldsBy(coId)
							.FirstOrDefault(x => x.Alias.Equals(field.alias)), val, locally);
					}

					break;
				}
				case CustomFieldType.Reference:
				{
					if (!string.IsNullOrEmpty($"{val}"))
					{
						try
						{
							// Tries the controller's reference lookup by field id first; if
							// anything in it throws, such as Convert.ToInt32 on non-numeric text,
							// the formatted reference text is used instead.
							field.visibleValue = _instanceController.GetReferenceFieldSync(coId, Convert.ToInt32(val),
								field.id).Name;
						}
						catch
						{
							field.visibleValue = ConstructReferenceVisibleValue(_fieldCacheLogic.GetFieldsBy(coId)
								.FirstOrDefault(x => x.Alias.Equals(field.alias)), val, locally);
						}
					}

					break;
				}
				case CustomFieldType.Enum:
				{
					// Picks the first array field with this alias. value becomes the matching
					// option ids joined by commas, and visibleValue their names. With no such
					// field, the helpers return null or the raw text.
					var customField =
						(ICustomFieldArray)_fieldCacheLogic.GetFieldsBy(coId)
							.FirstOrDefault(x => x.Alias.Equals(field.alias) && x is ICustomFieldArray);
					field.value = ConstructEnumValue(customField, val);
					field.visibleValue = ConstructEnumVisibleValue(customField, val);
					break;
				}
				case CustomFieldType.Text:
				{
					// Non-string values are stored as JSON in both properties.
					if (val != null && !(val is string))
					{
						field.value = JsonConvert.SerializeObject(val);
						field.visibleValue = JsonConvert.SerializeObject(val);
					}

					break;
				}
				case CustomFieldType.DateTime:
				{
					// A DateTime is shown in local time. A non-empty string is parsed into value
					// and shown in local time, and empty input keeps the raw val.
					if (val is DateTime date)
					{
						field.visibleValue = date.ToLocalTime().ToString("yyyy-MM-dd HH:mm",
							CultureInfo.GetCultureInfo("en-GB"));
					}
					else
					{
						if (string.IsNullOrEmpty($"{val}"))
						{
							break;
						}
						if (val is string stringObj)
						{
							field.value = stringObj.ToDateTime();
							field.visibleValue =
								stringObj.ToDateTime()
									.ToLocalTime()
									.ToString("yyyy-MM-dd HH:mm",
										CultureInfo.GetCultureInfo("en-GB"));
						}
					}

					break;
				}
				case CustomFieldType.Signature:
				{
					// A string shows Signed when HasImage finds an image in it and Unsigned
					// otherwise; any non-string clears value.
					if (val is string)
					{
						field.visibleValue = SignatureFieldHelper.HasImage(val.ToString()) ? "Signed" : "Unsigned";
					}
					else
					{
						field.value = null;
						field.visibleValue = "Unsigned";
					}
					break;
				}
				case CustomFieldType.Float:
				{
					if (val is double doubleVal)
					{
						field.visibleValue = doubleVal.ToString(CultureInfo.GetCultureInfo("en-GB"));
					}
					break;
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// For array input, keeps the option ids whose text equals an element's Stringify form, in
		/// option order; other input is handled as text. Errors are logged and give null.
		/// </summary>
		private static string ConstructEnumValue(ICustomFieldArray customFieldArray, object value)
		{
			try
			{
				if (value is object[] objects)
				{
					return string.Join(",",
						customFieldArray.Options.Where(option => objects.Any(obj => obj.Stringify() == option.Id))
							.Select(option => option.Id));
				}
				else
				{
					return ConstructEnumValue(customFieldArray, $"{value}");
				}
			}
			catch (Exception e)
			{
				Logger.Error($"Imp #101914 :: {e.Message} {e.StackTrace}", e);
			}
			return null;
		}

		private static string ConstructEnumValue(ICustomFieldArray customFieldArray, string value)
		{
			// Outer brackets are removed before splitting, so "[a, b]" gives the entries a and b.
			var trimmedValues = value.Trim('[', ']').Split(',').Select(y => y.Trim()).ToList();
			// A list with at most one entry, or a single-select field, is matched as one id
			// against the trimmed text without its brackets.
			if (!customFieldArray.Multiselect || trimmedValues.Count <= 1)
			{
				return customFieldArray.Options.FirstOrDefault(x => x.Id == value.Trim().Trim('[', ']').Trim())?.Id;
			}
			// Several entries on a multiselect field are joined in option order, e.g. "[c, a]"
			// with options a,b,c gives "a,c"; unknown entries are dropped.
			return string.Join(",",
				customFieldArray.Options.Where(x => trimmedValues.Any(y => y == x.Id))
					.Select(z => z.Id));
		}

		/// <summary>
		/// Maps ids to option names joined by ", ". If the field is not an array field, or a lookup
		/// throws, the raw text of val is returned.
		/// </summary>
		private static string ConstructEnumVisibleValue(ICustomField field, object val)
		{
			try
			{
				if (field is ICustomFieldArray customFieldArray)
				{
					if (val is object[] objects)
					{
						return string.Join(", ",
							customFieldArray.Options.Where(x => objects.Any(y => y.Stringify() == x.Id))
								.Select(z => z.Name));
					}
					else
					{
						return ConstructEnumVisibleValue(customFieldArray, $"{val}");
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error($"{e.Message} {e.StackTrace}", e);
			}
			return $"{val}";
		}

		/// <summary>
		/// Text with no bracket or comma is one id and returns its name, or null when unknown.
		/// Otherwise each trimmed entry also loses surrounding double quotes, so ["a", "b"] matches
		/// ids a and b.
		/// </summary>
		private static string ConstructEnumVisibleValue(ICustomFieldArray customFieldArray, string value)
		{
			var trimmedValues = value.Trim('[', ']').Split(',').Select(y => y.Trim());
			if (!value.ContainsAny("[", "]", ","))
			{
				return customFieldArray.Options.FirstOrDefault(x => x.Id == value)?.Name;
			}
			
			return String.Join(", ", customFieldArray.Options.Where(x => trimmedValues.Select(t => t.Trim('"')).Any(y => y == x.Id)).Select(z => z.Name));
		}

		/// <summary>
		/// Shows a referenced instance in the field's display format. The referenced object id
		/// comes from a Reference or ReferenceToList field, or is -1 for any other field.
		/// </summary>
		private string ConstructReferenceVisibleValue(ICustomField field, object val, bool locally)
		{
			if (string.IsNullOrEmpty(val?.ToString()))
			{
				return string.Empty;
			}

			var coId = (field as ICustomFieldReference)?.ReferenceCoId
				?? (field as ICustomFieldReferenceToList)?.ReferenceCoId
				?? -1;
			// The raw value is read as a numeric instance id.
			var id = $"{val}".ToNumeric(-1);
			var customInstance = GetInstance(coId, id, locally);
			if (customInstance == null)
			{
				// When the instance is still not found after any sync, the raw id text is shown.
				return $"{val}";
			}
			var displayFormat = (field as ICustomFieldReference)?.DisplayFormat
				?? (field as ICustomFieldReferenceToList)?.DisplayFormat;
			var displayValue = CustomFieldsHelper.RefVisualValueInDisplayFormat(
				_fieldCacheLogic.GetFieldsBy(coId), customInstance, displayFormat, _l10NProvider);
			// An empty formatted result also falls back to the raw id text.
			return displayValue.Length > 0 ? displayValue : $"{val}";
		}
		
		/// <summary>
		/// Accepts a GlobalReferenceValue or its JSON text, picks the reference entry whose
		/// ReferenceCoId equals the value's Model, and formats the instance with that entry's
		/// display format.
		/// </summary>
		private string ConstructGlobalReferenceVisibleValue(ICustomField field, object val, bool locally)
		{
			if (val == null)
			{
				return string.Empty;
			}
			GlobalReferenceValue? globalRefValue = null;

			switch (val)
			{
				case GlobalReferenceValue refVal:
					globalRefValue = refVal;
					break;
				case string { Length: > 0 } strVal:
				{
					try
					{
						globalRefValue = JsonConvert.DeserializeObject<GlobalReferenceValue>(strVal);
					}
					catch (JsonException ex)
					{
						// Text that is not valid JSON is shown as it is, such as a default value's
						// Name passed in by the dynParam overload.
						return strVal;
					}
					break;
				}
			}

			// Other types, empty strings and JSON that deserializes to null end here with the raw
			// text.
			if (globalRefValue == null)
			{
				return $"{val}";
			}
			var globalReferenceField = field as ICustomFieldGlobalReference;
			if (globalReferenceField?.References == null)
			{
				return $"{val}";
			}
			var referenceData = globalReferenceField.References.FirstOrDefault(x => x.ReferenceCoId == globalRefValue.Model);
			// Without a matching entry, the value's own Model is used as the object id and the
			// display format is null.
			var coId = referenceData?.ReferenceCoId ?? globalRefValue.Model;
			var ciId = globalRefValue.Id;
			var ciInstance = GetInstance(coId, ciId, locally);
			
			if (ciInstance == null)
			{
				// A missing instance shows the bare id.
				return $"{globalRefValue.Id}";
			};
			
			var displayFormat = referenceData?.DisplayFormat;
			var displayValue = CustomFieldsHelper.RefVisualValueInDisplayFormat(
				_fieldCacheLogic.GetFieldsBy(coId), ciInstance, displayFormat, _l10NProvider);
			return displayValue.Length > 0 ? displayValue : $"{globalRefValue.Id}";
		}

		/// <summary>
		/// Reads the instance from the controller. When it is absent and not local, requests a sync
		/// of that one id and reads again; the second read can still return null.
		/// </summary>
		private CustomInstance GetInstance(int coId, int ciId, bool locally)
		{
			var instance = _instanceController.GetInstanceBy(coId, ciId);
			if (instance != null || locally)
			{
				return instance;
			}
			// The sync packet size comes from GetRecordsLimit.
			_instanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());
			return _instanceController.GetInstanceBy(coId, ciId);
		}
		
		private int GetRecordsLimit()
		{
			// Uses 15 when the remote settings or their limit are absent.
			return _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
		}

		/// <summary>
		/// Collects ids that are not yet cached, syncs them in one batch unless local, then formats
		/// each id through ConstructReferenceVisibleValue and joins them with ", ". The later
		/// per-id lookup only syncs ids still missing after the batch.
		/// </summary>
		private string ConstructRtlVisibleValue(ICustomField field, object val, bool locally)
		{
			var ciIds = GetCiIds(val);
			var refCoId = (field as ICustomFieldReferenceToList)?.ReferenceCoId ?? -1;

			// Check cache for data
			var lostIds = ciIds.Select(ciId =>
				new { ciId, instance = _instanceController.GetInstanceBy(refCoId, ciId) }).Where(a => a.instance == null)
				.Select(a => a.ciId).ToList();
			// Set data
			if (!locally && lostIds.Count > 0)
			{
				_instanceController.SyncInstancesForSync(lostIds, refCoId, GetRecordsLimit());
			}
			var displayValueObjects = ciIds.Select(ciId => ConstructReferenceVisibleValue(field, ciId, locally)).ToList();
			
			return displayValueObjects.Count > 0 ? string.Join(", ", displayValueObjects.ToArray()) : string.Empty;
		}

		/// <summary>
		/// Only int[], object[] and double[] are read; any other value, including comma-separated
		/// text, yields no ids and thus an empty display. Convert.ToInt32 rounds doubles half to
		/// even, e.g. 2.5 → 2.
		/// </summary>
		private static List<int> GetCiIds(object val)
		{
			switch (val)
			{
				case int[] intsArray:
					return intsArray.ToList();
				case object[] objectsArray:
					return objectsArray.Select(Convert.ToInt32).ToList();
				case double[] doubles:
					return doubles.Select(Convert.ToInt32).ToList();
				default:
					return new List<int>();
			}
		}

		/// <summary>
		/// Validates and normalizes a value; a rejection sets errorMsg and returns empty.
		/// Validating cases that pass fall through to default, which returns val's text unchanged.
		/// </summary>
		private string CalculateValueUnsafe(ICustomField field, object val, out string errorMsg)
		{
			errorMsg = null;
			if (val == null || string.IsNullOrEmpty($"{val}"))
			{
				return string.Empty;
			}

			switch (field.FieldType)
			{
				case CustomFieldType.Boolean:
				{
					// Accepts true/1 and false/0 in any letter case and normalizes them to
					// "true"/"false".
					if ($"{val}".ToLower().Equals("true") || $"{val}".ToLower().Equals("1"))
					{
						return "true";
					}
					if ($"{val}".ToLower().Equals("false") || $"{val}".ToLower().Equals("0"))
					{
						return "false";
					}
					errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
					return string.Empty;
				}
				case CustomFieldType.Text:
				{
					// A MaxLength of zero or less means no limit.
					if (field is ICustomFieldText customFieldText &&
						customFieldText.MaxLength > 0 && $"{val}".Length > customFieldText.MaxLength)
					{
						errorMsg =
							$"Maximum line length ({customFieldText.MaxLength}) has exceeded. Please enter a valid value";
						return string.Empty;
					}
					goto default;
				}
				case CustomFieldType.Float:
				{
					if (field is ICustomFieldFloat customFieldFloat &&
						!CheckFloatValue(ToDouble($"{val}"), customFieldFloat.SubType))
					{
						errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
						return string.Empty;
					}
					goto default;
				}
				case CustomFieldType.Integer:
				{
					if (field is ICustomFieldInteger customFieldInteger &&
						!CheckIntValue($"{val}", customFieldInteger.SubType))
					{
						errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
						return string.Empty;
					}
					goto default;
				}
				case CustomFieldType.DateTime:
				{
					if (!$"{val}".IsDateTime())
					{
						errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
						return string.Empty;
					}
					goto default;
				}
				case CustomFieldType.ReferenceToList:
				{
					// Only an object[] is read; other values give empty.
					var ids = (val as object[] ?? Array.Empty<object>()).Select(Convert.ToInt32).ToList();
					return ids.Count > 0 ? string.Join(",", ids.ToArray()) : string.Empty;
				}
				case CustomFieldType.Reference:
				{
					// Non-numeric text throws here and is reported through the wrapper's generic
					// message.
					var result = Convert.ToInt32($"{val}");
					return $"{result}";
				}
				case CustomFieldType.GlobalReference:
				{
					string result;
					switch (val)
					{
						case GlobalReferenceValue refVal:
							result = JsonConvert.SerializeObject(refVal);
							break;
						case string strVal:
							try
							{
								// Round-trips the JSON so the stored text is the serializer's own
								// form; invalid JSON sets the error and an empty result.
								result = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<GlobalReferenceValue>(strVal));
							}
							catch (JsonException ex)
							{
								errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
								result = string.Empty;
							}
							break;
						default:
							return $"{val}";
					}
					return result;
				}
				default:
				{
					return $"{val}";
				}
			}
		}

		/// <summary>
		/// Empty text counts as 0, and commas become dots, so "3,5" parses as 3.5 under en-GB.
		/// </summary>
		private double ToDouble(string strDouble)
		{
			if (string.IsNullOrEmpty(strDouble))
			{
				strDouble = "0";
			}
			return Convert.ToDouble(strDouble.Replace(",", "."), CultureInfo.GetCultureInfo("en-GB"));
		}

		/// <summary>
		/// Decimal is bounded by ±99999999.99, Single by the int range, and Double and any unlisted
		/// subtype by the long range.
		/// </summary>
		private bool CheckFloatValue(double doubleValue, CustomFieldFloatType subType)
		{
			switch (subType)
			{
				case CustomFieldFloatType.Decimal:
					return CheckFloatValue(doubleValue, DecimalMin, DecimalMax);
				case CustomFieldFloatType.Single:
					return CheckFloatValue(doubleValue, SingleMin, SingleMax);
				case CustomFieldFloatType.Double:
				default:
					return CheckFloatValue(doubleValue, DoubleMin, DoubleMax);
			}
		}

		/// <summary>
		/// Both bounds are inclusive.
		/// </summary>
		private bool CheckFloatValue(double doubleValue, double min, double max)
		{
			return doubleValue >= min && doubleValue <= max;
		}

		/// <summary>
		/// Byte allows 0..255, Short -32768..32767, Long the int range, and other subtypes the full
		/// long range.
		/// </summary>
		private bool CheckIntValue(string value, CustomFieldIntegerType subType)
		{
			switch (subType)
			{
				case CustomFieldIntegerType.Byte:
					return CheckIntValue(value, ByteMin, ByteMax);
				case CustomFieldIntegerType.Short:
					return CheckIntValue(value, ShortMin, ShortMax);
				case CustomFieldIntegerType.Long:
					return CheckIntValue(value, LongMin, LongMax);
				default:
					return CheckIntValue(value, long.MinValue, long.MaxValue);
			}
		}

		/// <summary>
		/// Text that Convert.ToInt64 cannot parse, or that lies beyond the long range, returns
		/// false; e.g. "300" fails Byte and "12.5" fails every subtype.
		/// </summary>
		private bool CheckIntValue(string value, long min, long max)
		{
			try
			{
				var longValue = Convert.ToInt64(value);
				return longValue >= min && longValue <= max;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Same checks as CalculateValueUnsafe without conversion; types with no case, references
		/// among them, are accepted.
		/// </summary>
		private bool CheckValueUnsafe(ICustomField field, object val, out string errorMsg)
		{
			errorMsg = null;
			if (val == null || string.IsNullOrEmpty($"{val}"))
			{
				return true;
			}

			switch (field.FieldType)
			{
				case CustomFieldType.Boolean:
				{
					if ($"{val}".ToLower().Equals("true") || $"{val}".ToLower().Equals("1"))
					{
						return true;
					}
					if ($"{val}".ToLower().Equals("false") || $"{val}".ToLower().Equals("0"))
					{
						return true;
					}
					errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
					return false;
				}
				case CustomFieldType.Text:
				{
					if (field is ICustomFieldText customFieldText &&
						customFieldText.MaxLength > 0 && $"{val}".Length > customFieldText.MaxLength)
					{
						errorMsg =
							$"Maximum line length ({customFieldText.MaxLength}) has exceeded. Please enter a valid value";
						return false;
					}
					break;
				}
				case CustomFieldType.Float:
				{
					if (field is ICustomFieldFloat customFieldFloat &&
						!CheckFloatValue(ToDouble($"{val}"), customFieldFloat.SubType))
					{
						errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
						return false;
					}
					break;
				}
				case CustomFieldType.Integer:
				{
					if (field is ICustomFieldInteger customFieldInteger &&
						!CheckIntValue($"{val}", customFieldInteger.SubType))
					{
						errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
						return false;
					}
					break;
				}
				case CustomFieldType.DateTime:
				{
					if (!$"{val}".IsDateTime())
					{
						errorMsg = $"The value entered in the '{field.Alias}' is invalid.";
						return false;
					}
					break;
				}
				default:
					break;
			}

			return true;
		}

		/// <summary>
		/// Null-safe wrapper over the Stringify extension; null gives null.
		/// </summary>
		private static string Stringify(object? arg) => arg?.Stringify();

		#endregion

		#region Private Variables

		/// <summary>
		/// One logger shared by all instances, including the static helpers.
		/// </summary>
		private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<FieldsCalculationHelper>();

		#endregion
	}
}
