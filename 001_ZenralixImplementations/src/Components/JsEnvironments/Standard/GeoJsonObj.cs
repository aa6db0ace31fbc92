/*
 * Holds a GeoJSON feature collection parsed from a string and lets callers read and edit its
 * features, sections and groups in place. The constructor deserializes once; invalid JSON or a
 * null result leaves an empty collection, with the error logged. Properties, appearance options
 * and the draw, point and line defaults are taken from the collection at that moment. Features are
 * matched by Id, sections by their "id" and "name" entries, and groups by "section" plus "id" and
 * "name". The AddOrReplace methods locate an existing entry through these lookups and overwrite it
 * at the same index, or append when none is found.
 */
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.JsEnvironments;
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard;

public class GeoJsonObj : IGeoJsonObj, IGeoJsonObjReadOnly
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJsonObj>();

    public GeoJsonObj(string geoJson)
    {
        FeatureCollection = Deserialize(geoJson);
        
        // A collection without properties gets an empty GeoJsonProperties, so the derived values
        // read below always have a source.
        Properties = FeatureCollection.Properties != null
            ? new GeoJsonProperties(FeatureCollection.Properties)
            : new GeoJsonProperties();
        Options = FeatureCollection.Options != null
            ? new AppearanceOptions(FeatureCollection.Options)
            : null;
        // These are copied once from Properties here and are not recomputed by any method of this
        // class.
        IsDrawEnabled = Properties.IsDrawEnabled;
        PointDefaults = Properties.PointDefaults;
        LineDefaults = Properties.LineDefaults;
    }

    public FeatureCollection FeatureCollection { get; private set; }
    public IReadOnlyList<Feature> Features => FeatureCollection.Features;
    public IReadOnlyList<IDictionary<string, object>> Sections => FeatureCollection.Sections;
    public IReadOnlyList<IDictionary<string, object>> Groups => FeatureCollection.Groups;
    public GeoJsonProperties Properties { get; private set; }
    public AppearanceOptions Options { get; private set; }
    public bool IsDrawEnabled { get; private set; }
    public IReadOnlyDictionary<string, object> PointDefaults { get; private set; }
    public IReadOnlyDictionary<string, object> LineDefaults { get; private set; }

    public Feature GetFeature(string id)
    {
        // A null id returns null instead of matching a feature whose Id is null.
        return id == null
            ? null
            : Features.FirstOrDefault(x => x.Id == id);
    }

    public Feature GetFeature(string sectionId, string id)
    {
        // Unlike the one-argument overload, a null argument acts as a wildcard. With both null the
        // first feature is returned; with sectionId "a" and id null, the first feature whose
        // "section" property reads "a" is returned.
        return Features.FirstOrDefault(x =>
            (sectionId == null || GetFeatureSection(x) == sectionId) &&
            (id == null || x.Id == id)
        );
    }

    public int GetFeatureIndex(string id)
    {
        // Pairs each feature with its position, so a feature with Id "x" at position 2 yields 2;
        // no match yields -1.
        return Features
            .Select((feature, index) => new {feature, index})
            .FirstOrDefault(x => x.feature.Id == id)
            ?.index ?? -1;
    }

    public void AddOrReplaceFeature(Feature feature)
    {
        // Only the first feature with the same Id is replaced, and it keeps its position in the
        // list; otherwise the new feature goes to the end.
        var currentFeature = FeatureCollection.Features.FirstOrDefault(x => x.Id == feature.Id);
        var featureIndex = currentFeature != null
            ? FeatureCollection.Features.IndexOf(currentFeature)
            : -1;

        if (featureIndex < 0)
        {
            FeatureCollection.Features.Add(feature);
        }
        else
        {
            FeatureCollection.Features[featureIndex] = feature;
        }
    }

    public void SetFeatures(IEnumerable<Feature> features)
    {
        // The list is cleared before the null check, so passing null leaves the collection with no
        // features.
        FeatureCollection.Features.Clear();

        if (features != null)
        {
            FeatureCollection.Features.AddRange(features);
        }
    }

    public bool RemoveFeature(string id)
    {
        // Only the first feature with a matching Id is removed.
        var index = FeatureCollection.Features.FindIndex(x => x.Id == id);
        if (index < 0)
        {
            return false;
        }

        FeatureCollection.Features.RemoveAt(index);
        return true;
    }

    public IDictionary<string, object> GetSection(string id, string name = null)
    {
        var sections = Sections;
        if (sections == null)
        {
            return null;
        }

        // Null arguments are wildcards. Values are compared with object.Equals, so a stored value
        // matches only when it is a string equal to the argument; a number stored under "id" does
        // not match its text form.
        return sections.FirstOrDefault(x => 
                (id == null || (x.TryGetValue("id", out var id1) && Equals(id1, id))) &&
                (name == null || (x.TryGetValue("name", out var name1) && Equals(name1, name)))
        );
    }

    public void AddOrReplaceSection(IDictionary<string, object> section)
    {
        var sectionIndex = FindSectionIndex(section);
        // A collection without a sections list gets one.
        (FeatureCollection.Sections ??= new List<IDictionary<string, object>>()).AddOrReplace(sectionIndex, section);
    }

    public IDictionary<string, object> GetGroup(string sectionId, string id, string name = null)
    {
        var groups = Groups;
        if (groups == null)
        {
            return null;
        }

        // Unlike id and name, sectionId is not a wildcard. A group must carry a "section" entry
        // equal to it, so a null sectionId matches only groups whose "section" value is null.
        return groups.FirstOrDefault(x =>
                x.TryGetValue("section", out var section) && Equals(section, sectionId) &&
            (id == null || (x.TryGetValue("id", out var id1) && Equals(id1, id))) &&
            (name == null || (x.TryGetValue("name", out var name1) && Equals(name1, name)))
        );
    }

    public void AddOrReplaceGroup(IDictionary<string, object> group)
    {
        var groupIndex = FindGroupIndex(group);
        (FeatureCollection.Groups ??= new List<IDictionary<string, object>>()).AddOrReplace(groupIndex, group);
    }
    private static FeatureCollection Deserialize(string str)
    {
        try
        {
            // A JSON "null" input deserializes to null and is replaced by an empty collection, as
            // is any parse failure below.
            return JsonConvert.DeserializeObject<FeatureCollection>(str) ?? new FeatureCollection();
        }
        catch (Exception e)
        {
            Logger.Error(e.Message + " " + e.StackTrace, e);
            return new FeatureCollection();
        }
    }

    private static string GetFeatureSection(Feature feature)
    {
        if (!feature.Properties.TryGetValue("section", out var section))
        {
            return null;
        }

        // The section value is compared through its text form here, unlike the Equals comparison
        // used for section dictionaries.
        return section.ToString();
    }

    private int FindSectionIndex(IDictionary<string, object> section)
    {
        // "key" wins over "id", matching lookups done through the script wrapper; with neither,
        // the section is appended.
        var id = section.TryGetValue("key", out var key) || section.TryGetValue("id", out key)
            ? key?.ToString()
            : null;
        // Only the id is passed, so the section's "name" plays no part in finding the one to
        // replace.
        var exists = id == null ? null : GetSection(id);

        // IndexOf finds the same dictionary instance that GetSection returned; Sections is
        // non-null whenever a match exists.
        return exists != null
            ? FeatureCollection.Sections.IndexOf(exists)
            : -1;
    }

    private int FindGroupIndex(IDictionary<string, object> group)
    {
        var sectionId = group.TryGetValue("section", out var section) ? section?.ToString() : null;
        var id = group.TryGetValue("key", out var key) || group.TryGetValue("id", out key)
            ? key.ToString()
            : null;
        // With neither "key" nor "id", id is null and GetGroup treats it as a wildcard. The first
        // group of the same section is then found and replaced rather than a new one appended.
        var exists = GetGroup(sectionId, id);

        return exists != null
            ? FeatureCollection.Groups.IndexOf(exists)
            : -1;
    }
}
