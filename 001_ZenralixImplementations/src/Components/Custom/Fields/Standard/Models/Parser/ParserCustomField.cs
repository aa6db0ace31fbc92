/*
 * Turns a UTF-8 JSON array of field definitions into a list of typed field objects. Pars decodes
 * the bytes, parses them as a JArray and passes it to JsonToCustomFields. That method switches on
 * each entry's "type" string to build the matching subclass with its type-specific settings, then
 * fills the shared properties on every object. A second pass over the finished list links
 * Reference fields to the reference fields they depend on, and ParseInt reads integer keys that
 * may arrive as numbers or strings. Some nested values (enum options, geo settings, global
 * references) are wrapped so a bad value is logged and defaulted; any other exception, including a
 * failed cast of a simple key, reaches Pars, which logs the input text and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Implementations.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.Parser;
using Newtonsoft.Json.Linq;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Parser;

/// <summary>  The ParserCustomField class parses JSON arrays of Custom Field definitions into Custom Field objects. </summary>
public class ParserCustomField : IParser
{
	private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ParserCustomField>();

	/// <summary>
	/// The list is returned through `as T`, so T must be a type a List&lt;CustomFieldStandard&gt;
	/// converts to (such as that list type itself); any other T yields null rather than an error.
	/// </summary>
	public T Pars<T>(byte[] jsonByteArray) where T: class, new()
	{
		try
		{
			// JArray.Parse throws when the top-level JSON is not an array, and null input throws
			// during decoding; both land in the catch below.
			return JsonToCustomFields(JArray.Parse(global::System.Text.Encoding.UTF8.GetString(jsonByteArray))) as T;
		}
		catch (Exception e)
		{
			// The `?? []` lets the handler log even when the input was null, so the original error
			// is not replaced by a second exception raised inside the catch.
			var jsonString = global::System.Text.Encoding.UTF8.GetString(jsonByteArray ?? []);
			Logger.Error($"[{jsonString}] throws {e.Message} {e.StackTrace}", e);
			// A bare throw keeps the original stack trace for the caller.
			throw;
		}
	}
	
	private static IEnumerable<CustomFieldStandard> JsonToCustomFields(JArray arrayOfObject)
	{
		var result = new List<CustomFieldStandard>();
		
		foreach (var entry in arrayOfObject)
		{
			CustomFieldStandard field = null;
				
			// A missing "type" key becomes an empty string, which falls to the default case, so
			// such entries are still kept in the result as Invalid fields.
			var type = (string) entry.SelectToken("type") ?? string.Empty;
			switch (type)
			{
				case "autonumber":
					field = new CustomFieldAutonumberStandard()
					{
						FieldType = CustomFieldType.Autonumber
					};
					break;
					
				case "boolean":
					// Only the exact text "checkbox" selects Checkbox; any other value, including
					// a missing key, gives Switch.
					var showAs = (string) entry.SelectToken("show_as") ?? string.Empty;
					field = new CustomFieldBooleanStandard()
					{
						FieldType = CustomFieldType.Boolean,
						DisplayType = showAs == "checkbox" ? CustomFieldBooleanType.Checkbox : CustomFieldBooleanType.Switch
					};
					break;
					
				case "datetime":
					field = new CustomFieldDateTimeStandard()
					{
						FieldType = CustomFieldType.DateTime,
						OnlyDate = entry.SelectToken("only_date") != null && (bool)entry.SelectToken("only_date")
					};
					break;
					
				case "float":
					// Sub-type matching is case-sensitive: "decimal" and "single" are recognised,
					// and anything else, including a missing key, means Double; min and max stay
					// null when absent.
					var floatSubType = (string) entry.SelectToken("sub_type") ?? string.Empty;
				    field = new CustomFieldFloatStandard()
				    {
				        FieldType = CustomFieldType.Float,
				        SubType = floatSubType.Equals("decimal") ? CustomFieldFloatType.Decimal : floatSubType.Equals("single") ? CustomFieldFloatType.Single : CustomFieldFloatType.Double,
				        MinValue = entry.SelectToken("min") == null ? (double?) null : (double?)entry.SelectToken("min"),
				        MaxValue = entry.SelectToken("max") == null ? (double?) null : (double?)entry.SelectToken("max"),
				    };
				    break;
				
				case "integer":
					// Case-sensitive: "byte", "short" and "long" are recognised, and every other
					// value, including a missing key, means Integer.
					var intSubType = (string) entry.SelectToken("sub_type") ?? string.Empty;
				    field = new CustomFieldIntegerStandard()
				    {
				        FieldType = CustomFieldType.Integer,
				        SubType = intSubType.Equals("byte") ? CustomFieldIntegerType.Byte : intSubType.Equals("short") ? CustomFieldIntegerType.Short : intSubType.Equals("long") ? CustomFieldIntegerType.Long : CustomFieldIntegerType.Integer,
				        MinValue = entry.SelectToken("min") == null ? (long?) null : (long?)entry.SelectToken("min"),
				        MaxValue = entry.SelectToken("max") == null ? (long?) null : (long?)entry.SelectToken("max"),
				    };
				    break;
				
				case "enum":
					var subType = (string) entry.SelectToken("sub_type") ?? string.Empty;
					// Options are read only when the key holds a JSON array; otherwise the field
					// keeps an empty option list.
					var options = entry.SelectToken("options") as JArray;
					var optionsValue = new List<CustomFieldArrayItem>();
					
					if (options != null)
					{
						// Sub-type "number" deserializes options as integer items and anything
						// else as string items; on a deserialization error optionsValue stays the
						// empty list created above.
						if (subType == "number")
						{
							try
							{
								optionsValue = options.ToObject<IList<CustomFieldArrayItemIntegerStandard>>().Cast<CustomFieldArrayItem>().ToList();
							}
							catch (Exception e)
							{
								Logger.Error($"{e.Message} {e.StackTrace}", e);
							}
						}
						else
						{
							try
							{
								optionsValue = options.ToObject<IList<CustomFieldArrayItemStringStandard>>().Cast<CustomFieldArrayItem>().ToList();
							}
							catch (Exception e)
							{
								Logger.Error($"{e.Message} {e.StackTrace}", e);
							}
						}
					}
					
					field = new CustomFieldArrayStandard()
					{
						FieldType = CustomFieldType.Array,
						SubType = subType == "number" ? CustomFieldArrayType.Number : CustomFieldArrayType.String,
						Options = optionsValue,
						Multiselect = entry.SelectToken("multiselect") != null && $"{entry.SelectToken("multiselect")}".ToLower().Equals("true")
					};
					break;
					
				case "text":
					field = new CustomFieldTextStandard()
					{
						FieldType = CustomFieldType.Text,
						IsBarcode = entry.SelectToken("barcode") != null && (bool)entry.SelectToken("barcode"),
						IsSignature = entry.SelectToken("signature") != null && (bool)entry.SelectToken("signature"),
						SignatureHeader = (string)entry.SelectToken("signature_header") ?? string.Empty,
						SignatureText = (string)entry.SelectToken("signature_text") ?? "signed",
						MaxLength = entry.SelectToken("max_length") != null ? ((string)entry.SelectToken("max_length")).ToNumeric(0) : 0
					};
					break;
				
				case "reference":
					field = new CustomFieldReferenceStandard()
					{
						FieldType = CustomFieldType.Reference,
						DependentFrom = (entry.SelectToken("dependent_from") as JArray)?.ToObject<IList<int>>()?.ToList(),
						ReferenceCoId = ParseInt(entry, "co_id"),
						ReferenceViewId = entry.SelectToken("view_mc") != null && entry.SelectToken("view_mc").Type != JTokenType.Null ? ParseInt(entry, "view_mc") : ParseInt(entry, "view_id"),
						RefSyncViewId = ParseInt(entry, "sync_view_id"),
						DisplayFormat = (string)entry.SelectToken("display_format") ?? string.Empty,
						Qualifier = (string)entry.SelectToken("qualifier") ?? string.Empty,
					};
					break;
				
				case "journal":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.Journal,
					};
					break;
				
				case "primary_key":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.PrimaryKey,
					};
					break;
				
				case "file":
					field = new CustomFieldFileStandard()
					{
						FieldType = CustomFieldType.File,
						AutoDeleteFile = entry.SelectToken("auto_delete_file") != null && (bool)entry.SelectToken("auto_delete_file")
					};
					break;
				
				case "reference_to_list":
					// Built like Reference but without a sync view id and with a view name; the
					// linking pass can add dependents to these fields but does not read their own
					// DependentFrom list.
					field = new CustomFieldReferenceToListStandard()
					{
						FieldType = CustomFieldType.ReferenceToList,
						DependentFrom = (entry.SelectToken("dependent_from") as JArray)?.ToObject<IList<int>>()?.ToList(),
						ReferenceCoId = ParseInt(entry, "co_id"),
						ReferenceViewId = entry.SelectToken("view_mc") != null && entry.SelectToken("view_mc").Type != JTokenType.Null ? ParseInt(entry, "view_mc") : ParseInt(entry, "view_id"),
						DisplayFormat = (string)entry.SelectToken("display_format") ?? string.Empty,
						ViewName = (string)entry.SelectToken("view_name") ?? string.Empty,
						Qualifier = (string)entry.SelectToken("qualifier") ?? string.Empty,
					};
					break;
				
				case "geojson":
					// Point is the fallback geometry; each optional nested object below is
					// deserialized on its own, so a malformed one is logged and left at its
					// default while the others still apply.
					var geoJsonType = CustomFieldGeoJsonType.Point;
					var geoJsonTypeToken = entry.SelectToken("geo_json_type");
					if (geoJsonTypeToken != null)
					{
						try
						{
							geoJsonType = geoJsonTypeToken.ToObject<CustomFieldGeoJsonType>();
						}
						catch (Exception e)
						{
							Logger.Error($"{e.Message} {e.StackTrace}", e);
						}
					}
					
					var defaultObjectTypePoints = default(CoIdAliasPair);
					var defaultObjectTypePointsToken = entry.SelectToken("default_object_type_points");
					if (defaultObjectTypePointsToken != null)
					{
						try
						{
							defaultObjectTypePoints = defaultObjectTypePointsToken.ToObject<CoIdAliasPair>();
						}
						catch (Exception e)
						{
							Logger.Error($"{e.Message} {e.StackTrace}", e);
						}
					}
					
					var defaultObjectTypeLinks = default(CoIdAliasPair);
					var defaultObjectTypeLinksToken = entry.SelectToken("default_object_type_links");
					if (defaultObjectTypeLinksToken != null)
					{
						try
						{
							defaultObjectTypeLinks = defaultObjectTypeLinksToken.ToObject<CoIdAliasPair>();
						}
						catch (Exception e)
						{
							Logger.Error($"{e.Message} {e.StackTrace}", e);
						}
					}
					
					var searchDataSource = default(CoIdAliasPair);
					var searchDataSourceToken = entry.SelectToken("search_data_source");
					if (searchDataSourceToken != null)
					{
						try
						{
							searchDataSource = searchDataSourceToken.ToObject<CoIdAliasPair>();
						}
						catch (Exception e)
						{
							Logger.Error($"{e.Message} {e.StackTrace}", e);
						}
					}
					
					var linkPoints = default(LinkPoints);
					var linkPointsToken = entry.SelectToken("link_points");
					if (linkPointsToken != null)
					{
						try
						{
							linkPoints = linkPointsToken.ToObject<LinkPoints>();
						}
						catch (Exception e)
						{
							Logger.Error($"{e.Message} {e.StackTrace}", e);
						}
					}
					
					field = new CustomFieldGeoJsonStandard()
					{
						FieldType = CustomFieldType.GeoJson,
						GeoJsonType = geoJsonType,
						AppearanceId = ParseInt(entry, "appearance_id", -1),
						DefaultObjectTypePoints = defaultObjectTypePoints,
						DefaultObjectTypeLinks = defaultObjectTypeLinks,
						SearchDataSource = searchDataSource,
						SearchOnMap = entry.SelectToken("search_on_map") != null && (bool)entry.SelectToken("search_on_map"),
						LinkPoints = linkPoints
					};
					break;
					
				case "signature":
					field = new CustomFieldSignatureStandard()
					{
						FieldType = CustomFieldType.Signature
					};
					break;
				
				case "formatted_text":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.FormattedText
					};
					break;
					
				case "connector_graph":
					var connectorGraphSubType = (string) entry.SelectToken("sub_type") ?? string.Empty;
				    field = new CustomFieldConnectorGraphStandard()
				    {
				        FieldType = CustomFieldType.ConnectorGraph,
				        SubType = connectorGraphSubType.ToLower().Equals("flowchart") ? CustomFieldConnectorGraphType.FlowChart : CustomFieldConnectorGraphType.Graph
				    };
				    break;
					
				case "geo_point":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.GeoPoint
					};
					break;
					
				case "geo_line_string":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.GeoLineString
					};
					break;
					
				case "geo_polygon":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.GeoPolygon
					};
					break;
					
				case "geo_geometry":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.GeoGeometry
					};
					break;
					
				case "global_reference":
					var refList = new List<ICustomFieldReferenceData>();
					var referencesToken = entry.SelectToken("references");
					if (referencesToken != null)
					{
						try
						{
							// A deserialization failure is logged and leaves the empty list,
							// producing a field with no references.
							refList = referencesToken.ToObject<IList<CustomFieldReferenceDataStandard>>().Cast<ICustomFieldReferenceData>().ToList();
						}
						catch (Exception e)
						{
							Logger.Error($"{e.Message} {e.StackTrace}", e);
						}
					}
					
					field = new CustomFieldGlobalReferenceStandard()
					{
						FieldType = CustomFieldType.GlobalReference,
						References = refList.Where(x => x.ReferenceCoId > 0 && x.ReferenceViewId > 0).ToList()
					};
					
					break;
					
				case "fa_icon":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.FaIcon
					};
					break;
				
				
				case "color":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.Color
					};
					break;
				
				case "string":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.String
					};
					break;
				
				case "data_template":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.DataTemplate
					};
					break;
				
				case "data_visual":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.DataVisual
					};
					break;
				
				case "condition":
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.Condition
					};
					break;
					
				// Unrecognised type strings still yield a field so its shared properties are
				// parsed, but it is marked Invalid.
				default:
					field = new CustomFieldStandard()
					{
						FieldType = CustomFieldType.Invalid
					};
					break;
			}
			
			
			if (field != null)
			{
				// Shared properties apply to every entry; missing string keys become empty
				// strings, and missing bool keys become false.
				field.Id = ParseInt(entry, "id");
				field.Name = (string)entry.SelectToken("name") ?? string.Empty;
				field.InitialValue = (string)entry.SelectToken("initial_value") ?? string.Empty;
				field.DefaultValue = (string)entry.SelectToken("default") ?? string.Empty;
				field.InitialDefaultValue = (string)entry.SelectToken("initial_default") ?? string.Empty;
				field.Alias = (string)entry.SelectToken("alias") ?? string.Empty;
				field.RequiredScript = (string)entry.SelectToken("required") ?? string.Empty;
				field.ReadOnlyScript = (string)entry.SelectToken("read_only") ?? string.Empty;
				field.HiddenScript = (string)entry.SelectToken("hidden") ?? string.Empty;
				field.DefaultValueScript = (string)entry.SelectToken("default_value_script") ?? string.Empty;
				field.CellEditScript = (string)entry.SelectToken("cell_edit") ?? string.Empty;
				field.Hide = entry.SelectToken("h") != null && (bool)entry.SelectToken("h");
				field.Hint = (string)entry.SelectToken("hint") ?? string.Empty;
				// -1 marks a missing or non-numeric article id, unlike Id, which falls back to 0.
				field.ArticleId = ParseInt(entry, "article_id", -1);
				// Text comparison as for multiselect, so both a JSON boolean and the string "true"
				// set audit.
				field.IsAudit = entry.SelectToken("audit") != null && $"{entry.SelectToken("audit")}".ToLower().Equals("true");
				field.IsComment = entry.SelectToken("comment") != null && (bool)entry.SelectToken("comment");
				field.IsPhoto = entry.SelectToken("photo") != null && (bool)entry.SelectToken("photo");
				field.IsVideo = entry.SelectToken("video") != null && (bool)entry.SelectToken("video");
				field.IsSystem = entry.SelectToken("system") != null && (bool)entry.SelectToken("system");
				field.FieldOptions = (string)entry.SelectToken("field_options") ?? string.Empty;
				field.AutoDeletePhoto = entry.SelectToken("auto_delete_photo") != null && (bool)entry.SelectToken("auto_delete_photo");

				// A missing or non-array key gives an empty list.
				var actionIds = (entry.SelectToken("action_ids") as JArray)?.ToObject<IList<int>>()?.ToList() ?? [];
				field.ActionIds = actionIds ?? [];
				
				result.Add(field);
			}
		}
		
		
		// add dependent fields
		foreach (var field in result.Where(field => field.FieldType == CustomFieldType.Reference))
		{
			// Runs only after every entry is built, so a dependency can name a field that appears
			// later in the array; each Reference entry is created as CustomFieldReferenceStandard
			// in the switch, which this cast relies on.
			AddToDependentFields(result, field as ICustomFieldReferenceBase);
		}
		
		
		
		return result;
	}

	
	/// <summary>
	/// Integer tokens are read directly and string tokens through ToNumeric with the same fallback;
	/// floats, booleans, JSON null and objects return the fallback, so "42" goes through ToNumeric
	/// and 4.5 gives the default. An integer outside the int range throws, which aborts the parse
	/// through Pars.
	/// </summary>
	private static int ParseInt(JToken entry, string key, int defaultValue = 0)
	{
		var token = entry.SelectToken(key);
		if (token == null) return defaultValue;

		switch (token.Type)
		{
			case JTokenType.Integer:
				return token.Value<int>();
			case JTokenType.String:
				return token.Value<string>().ToNumeric(defaultValue);
			default:
				return defaultValue;
		}
	}
	
	/// <summary>
	/// For a dependent field F with DependentFrom [5, 9], every Reference or ReferenceToList field
	/// whose Id is 5 or 9 gets F's Id appended to its DependentFields. The list is created on first
	/// use, fields of other types are skipped, and if several fields share one Id each of them
	/// receives the entry.
	/// </summary>
	private static void AddToDependentFields(IEnumerable<CustomFieldStandard> fields, ICustomFieldReferenceBase field)
	{
		foreach (var customFieldStandard in fields)
		{
			if (field.DependentFrom != null && field.DependentFrom.Contains(customFieldStandard.Id))
			{
				if (customFieldStandard.FieldType == CustomFieldType.Reference || customFieldStandard.FieldType == CustomFieldType.ReferenceToList)
				{
					// The type check also skips any matching field not derived from
					// CustomFieldReferenceBaseStandard, so the cast below cannot fail.
					if (customFieldStandard is CustomFieldReferenceBaseStandard reference)
					{
						reference.DependentFields ??= [];
						reference.DependentFields.Add(((ICustomFieldBase)field).Id);
					}
				}
			}
		}
	}
}
