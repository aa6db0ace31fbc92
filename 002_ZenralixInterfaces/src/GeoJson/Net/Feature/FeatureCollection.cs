using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GeoJson.Net.Feature
{
    /// <summary>
    /// GeoJSON FeatureCollection plus the members this project's map data adds next to
    /// "features": "properties", "options", "sections" and "groups". Features is never null;
    /// Properties starts empty; Options, Sections and Groups stay null unless the JSON has them,
    /// and null members are not written.
    /// </summary>
    public class FeatureCollection : GeoJSONObjectBase
    {
        private List<Feature> _features;

        public FeatureCollection() : this(new List<Feature>())
        {
        }

        public FeatureCollection(List<Feature> features) : base(GeoJSONObjectType.FeatureCollection)
        {
            _features = features ?? throw new ArgumentNullException(nameof(features));
        }

        [JsonProperty("features")]
        public List<Feature> Features
        {
            get => _features;
            private set => _features = value ?? new List<Feature>();
        }

        [JsonProperty("properties", NullValueHandling = NullValueHandling.Ignore)]
        public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        [JsonProperty("options", NullValueHandling = NullValueHandling.Ignore)]
        public IDictionary<string, object> Options { get; set; }

        [JsonProperty("sections", NullValueHandling = NullValueHandling.Ignore)]
        public List<IDictionary<string, object>> Sections { get; set; }

        [JsonProperty("groups", NullValueHandling = NullValueHandling.Ignore)]
        public List<IDictionary<string, object>> Groups { get; set; }
    }
}
