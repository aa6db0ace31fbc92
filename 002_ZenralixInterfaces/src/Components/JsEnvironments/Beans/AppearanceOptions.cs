/*
 * Holds map display options and converts them between an object and JSON. An instance can start
 * empty, be read from a JSON string through AppearanceOptionsConverter, be filled from a
 * dictionary through the key-based AddProperty, or be copied from another instance, and MergeWith
 * layers one instance over another. Reading sorts the known top-level keys (cluster, legend-show,
 * snapping, controls, draw, click, view-state) into typed properties and keeps unknown keys in
 * ExtraData. WriteJson puts the extra keys back at the top level, so they survive a
 * read-then-write round trip.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.JsEnvironments.Beans;

public class AppearanceOptions
{
	/// <summary>
	/// Default zoom bounds; the dictionary path clamps MinZoom to no less than 0 and MaxZoom to no
	/// more than 20, while the JSON path accepts any value.
	/// </summary>
	public const int DefaultMinZoom = 0;
	public const int DefaultMaxZoom = 20;
		
	public bool? Cluster { get; protected internal set; }
	
	public bool? ShowLegend { get; protected internal set; }
	
	public bool? Snapping { get; protected internal set; }
	
	public bool? ShowLocation { get; protected internal set; }
	
	/// <summary>
	/// -1 means no zoom was given; WriteJson leaves zoom out for any negative value.
	/// </summary>
	public int Zoom { get; protected internal set; } = -1;
	
	public int MinZoom { get; protected internal set; }
	
	public int MaxZoom { get; protected internal set; } = DefaultMaxZoom;
	
	public bool IsDrawEnabled { get; set; }
	
	public bool? Freeze { get; protected internal set; }
	
	public Coordinates? InitialPoint { get; protected internal set; }
	
	public IDictionary<string, object> Click { get; protected internal set; }
	
	public IDictionary<string, object> ExtraData { get; protected internal set; } = new Dictionary<string, object>();

	public AppearanceOptions() {}
		
	/// <summary>
	/// Parses with the converter, then copies the parsed instance through the copy constructor.
	/// </summary>
	public AppearanceOptions(string optionsStr) : this(JsonConvert.DeserializeObject<AppearanceOptions>(optionsStr, new AppearanceOptionsConverter())) {}
	
	/// <summary>
	/// ExtraData goes into a new dictionary, so adding keys to the copy leaves the source alone;
	/// Click still refers to the same dictionary, and nothing is copied deeply.
	/// </summary>
	public AppearanceOptions(AppearanceOptions options) : this()
	{
		Cluster = options.Cluster;
		ShowLegend = options.ShowLegend;
		Snapping = options.Snapping;
		ShowLocation = options.ShowLocation;
		IsDrawEnabled = options.IsDrawEnabled;
		Freeze = options.Freeze;
		Zoom = options.Zoom;
		MinZoom = options.MinZoom;
		MaxZoom = options.MaxZoom;
		InitialPoint = options.InitialPoint;
		Click = options.Click;
		ExtraData = options.ExtraData.ToDictionary(kv => kv.Key, kv => kv.Value);
	}
	
	public AppearanceOptions(IDictionary<string, object> options) : this()
	{
		Parse(options);
	}
	
	/// <summary>
	/// Nullable flags are overwritten only when options sets them. The other fields are always
	/// taken from options, even when they hold defaults, so merging in a fresh instance resets Zoom
	/// to -1 and Click to null. ExtraData is merged key by key: keys from options replace or add
	/// entries, and all other keys stay.
	/// </summary>
	public void MergeWith(AppearanceOptions options)
	{
		if (options.Cluster != null)
		{
			Cluster = options.Cluster;
		}

		if (options.ShowLegend != null)
		{
			ShowLegend = options.ShowLegend;
		}

		if (options.Snapping != null)
		{
			Snapping = options.Snapping;
		}

		if (options.ShowLocation != null)
		{
			ShowLocation = options.ShowLocation;
		}

		if (options.Freeze != null)
		{
			Freeze = options.Freeze;
		}

		IsDrawEnabled = options.IsDrawEnabled;
		Zoom = options.Zoom;
		MinZoom = options.MinZoom;
		MaxZoom = options.MaxZoom;
		InitialPoint = options.InitialPoint;
		Click = options.Click;
		
		foreach (var kv in options.ExtraData)
		{
			ExtraData[kv.Key] = kv.Value;
		}
	}

	private void Parse(IDictionary<string, object> options)
	{
		foreach (var properties in options)
		{
			this.AddProperty(properties.Key, properties.Value);
		}
	}
}

public class AppearanceOptionsConverter : JsonConverter<AppearanceOptions>
{
	public override void WriteJson(JsonWriter writer,
		AppearanceOptions value,
		JsonSerializer serializer)
	{
		// A flag that is null is written as true, so reading this output back gives explicit true
		// values instead of null.
		var optionsObject = new JObject
		{
			["cluster"] = value.Cluster ?? true,
			["legend-show"] = value.ShowLegend ?? true,
			["snapping"] = value.Snapping ?? true,
			["click"] = JObject.FromObject(
				value.Click ?? new Dictionary<string, object>(),
				serializer
			),
			["controls"] = new JObject
			{
				["mc_current_location"] = value.ShowLocation ?? true
			},
			["draw"] = new JObject
			{
				["enable"] = value.IsDrawEnabled
			}
		};

		var viewStateObject = new JObject
		{
			["freeze"] = value.Freeze ?? default
		};

		// Negative values are left out; with the defaults, zoom -1 is omitted while minZoom 0 and
		// maxZoom 20 are written.
		if (value.Zoom >= 0)
		{
			viewStateObject["zoom"] = value.Zoom;
		}

		if (value.MinZoom >= 0)
		{
			viewStateObject["minZoom"] = value.MinZoom;
		}

		if (value.MaxZoom >= 0)
		{
			viewStateObject["maxZoom"] = value.MaxZoom;
		}

		if (value.InitialPoint != null)
		{
			viewStateObject["latitude"] = value.InitialPoint.Value.Latitude;
			viewStateObject["longitude"] = value.InitialPoint.Value.Longitude;
		}

		optionsObject["view-state"] = viewStateObject;

		// Extra entries are written last, so an entry named like a known key replaces that key's
		// output.
		foreach (var kv in value.ExtraData)
		{
			optionsObject[kv.Key] = kv.Value == null ? JValue.CreateNull() : JToken.FromObject(kv.Value);
		}

		optionsObject.WriteTo(writer);
	}
		
	public override AppearanceOptions ReadJson(JsonReader reader,
		System.Type objectType,
		AppearanceOptions existingValue,
		bool hasExistingValue,
		JsonSerializer serializer)
	{
		// existingValue is ignored; a fresh instance is filled one top-level property at a time.
		var obj = JObject.Load(reader);
		var options = new AppearanceOptions();

		foreach (var property in obj.Properties())
		{
			options.AddProperty(property);
		}

		return options;
	}
}

internal static class AppearanceOptionsExtensions
{
	/// <summary>
	/// Each known key fills its properties and returns. A controls, draw, click or view-state value
	/// that is not an object fails its guard and, like any unknown key, ends up in ExtraData.
	/// </summary>
	internal static void AddProperty(this AppearanceOptions options, JProperty property)
	{
		switch (property.Name)
		{

			case "cluster":
				options.Cluster = property.Value?.ToObject<bool?>();
				return;

			case "legend-show":
				options.ShowLegend = property.Value?.ToObject<bool?>();
				return;

			case "snapping":
				options.Snapping = property.Value?.ToObject<bool?>();
				return;

			case "controls" when property.Value is JObject controlsObject:
				options.ShowLocation = controlsObject["mc_current_location"]?.ToObject<bool?>();
				return;

			case "draw" when property.Value is JObject drawObject:
				// A draw object without enable turns drawing off.
				options.IsDrawEnabled = drawObject["enable"]?.ToObject<bool>() ?? false;
				return;

			case "click" when property.Value is JObject clickObject:
				options.Click = clickObject.ToObject<Dictionary<string, object>>();
				return;
				
			case "view-state" when property.Value is JObject viewStateObject:
				options.Freeze = viewStateObject["freeze"]?.ToObject<bool?>();
				// Missing keys fall back to -1 and the default bounds; there is no clamping here,
				// so a minZoom of -3 stays -3.
				options.Zoom = viewStateObject["zoom"]?.ToObject<int>() ?? -1;
				options.MinZoom = viewStateObject["minZoom"]?.ToObject<int>() ?? AppearanceOptions.DefaultMinZoom;
				options.MaxZoom = viewStateObject["maxZoom"]?.ToObject<int>() ?? AppearanceOptions.DefaultMaxZoom;
				var latitude = viewStateObject["latitude"]?.ToObject<double>();
				var longitude = viewStateObject["longitude"]?.ToObject<double>();

				// Both coordinates are needed; otherwise InitialPoint keeps its earlier value,
				// which is null on a fresh instance.
				if (latitude == null || longitude == null) return;
				
				options.InitialPoint = new Coordinates(latitude.Value, longitude.Value);
				
				return;
		}

		// Если ниодного кейса не прошло - добавляем как дополнительное свойство.
		options.ExtraData[property.Name] = ToValue(property.Value);
	}

	/// <summary>
	/// Converts a token into plain values, recursively: objects become dictionaries, arrays become
	/// object arrays and scalars become their raw value. Any other kind of token becomes null.
	/// </summary>
	private static object ToValue(JToken token)
	{
		return token switch
		{
			JObject jObject => jObject.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value)),
			JArray jArray => jArray.Select(ToValue).ToArray(),
			JValue jValue => jValue.Value,
			_ => null
		};
	}

	/// <summary>
	/// Flags are taken only when the value is already a bool, so the string "true" yields null.
	/// Nested values are turned into text by string interpolation and then parsed as JSON, so they
	/// are read only when that text is a JSON object, as a JObject's is.
	/// </summary>
	internal static void AddProperty(this AppearanceOptions options, string key, object value)
	{
		switch (key)
		{

			case "cluster":
				options.Cluster = value is bool cValue ? cValue : null;
				return;

			case "legend-show":
				options.ShowLegend = value is bool slValue ? slValue : null;
				return;

			case "snapping":
				options.Snapping = value is bool sValue ? sValue : null;
				return;

			case "controls":
				var controlsObject = JsonConvert.DeserializeObject<IDictionary<string, object>>($"{value}");

				// Without an mc_current_location entry, ShowLocation keeps its value and break
				// ends the method without storing the key in ExtraData.
				if (controlsObject == null || !controlsObject.TryGetValue("mc_current_location", out var clValue))
				{
					break;
				}
				
				options.ShowLocation = clValue is bool clBool ? clBool : null;
				return;

			case "draw":
				var drawObject = JsonConvert.DeserializeObject<IDictionary<string, object>>($"{value}");
				
				options.IsDrawEnabled = drawObject.TryGetValue("enable", out var dValue) && dValue is bool && (bool) dValue;
				return;

			case "click":
				options.Click = JsonConvert.DeserializeObject<IDictionary<string, object>>($"{value}");
				return;
				
			case "view-state":
				var viewObject = JsonConvert.DeserializeObject<IDictionary<string, object>>($"{value}");

				if (viewObject == null)
				{
					break;
				}

				if (viewObject.TryGetValue("freeze", out var vFreeze))
				{
					options.Freeze = $"{vFreeze}".ToBoolean();
				}

				options.Zoom = viewObject.TryGetValue("zoom", out var vZoom) ? $" {vZoom}".ToNumeric(-1) : -1;

				var minZoom = viewObject.TryGetValue("minZoom", out var vMinZoom)
					? $"{vMinZoom}".ToNumeric(AppearanceOptions.DefaultMinZoom)
					: AppearanceOptions.DefaultMinZoom;

				// Clamped to the defaults: a minZoom of -3 becomes 0, and a maxZoom of 25 becomes
				// 20.
				options.MinZoom = System.Math.Max(minZoom, AppearanceOptions.DefaultMinZoom);

				var maxZoom = viewObject.TryGetValue("maxZoom", out var vMaxZoom) 
					? $"{vMaxZoom}".ToNumeric(AppearanceOptions.DefaultMaxZoom) 
					: AppearanceOptions.DefaultMaxZoom;

				options.MaxZoom = System.Math.Min(maxZoom, AppearanceOptions.DefaultMaxZoom);

				var lat = viewObject.TryGetValue("latitude", out var vLat) ? $"{vLat}".ToDouble() : null as double?;
				var lon = viewObject.TryGetValue("longitude", out var vLon) ? $"{vLon}".ToDouble() : null as double?;

				// If either coordinate is missing, InitialPoint is left as it was and the key is
				// not stored in ExtraData.
				if (lat == null || lon == null) break;
				
				options.InitialPoint = new Coordinates(lat.Value, lon.Value);
				return;

			// Unknown keys are stored as given, without the token conversion that the JSON path
			// applies.
			default:
				options.ExtraData[key] = value;
				break;
		}
	}
}
