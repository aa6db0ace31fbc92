/*
 * Converts GeoJSON features into plain nested dictionaries by serializing them to JSON and walking
 * the parsed tree, and turns such objects back into features.
 */
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

/// <summary>
///     Преобразование объектов geoJson во вложенные словари и обратно.
/// </summary>
public static class GeoJsonExtensions {
    public static Dictionary<string, object>? ToNestedDictionary(this Feature feature) {
        var json = JsonConvert.SerializeObject(feature);
        // Turning off date parsing keeps date-like strings as plain strings rather than DateTime
        // values.
        var jObject = JsonConvert.DeserializeObject<JObject>(json,
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;
        return ToValue(jObject) as Dictionary<string, object>;
    }

    private static object? ToValue(JToken token) {
        // Objects become dictionaries and arrays become object arrays, recursively, while leaves
        // yield their raw value.
        return token switch {
            JObject obj => obj.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value)!),
            JArray arr => arr.Select(ToValue).ToArray(),
            JValue val => val.Value,
            _ => null
        };
    }

    public static Feature? ToFeature(object? feature) {
        return JObject.FromObject(feature).ToObject<Feature>();
    }
}
