/*
 * Wraps one map element built from a GeoJSON string so that Jint scripts and the map host can work
 * with its features, sections, groups and selection. The host calls the PascalCase methods
 * (SetTargetFeature, AddOrUpdateFeature, UpdatePoints, DeleteFeature, SelectFeature and others) to
 * change the shared state: the target id, the selected feature and vertex, the pending draw action
 * and the draw object. FillContext then publishes the instance to the script as p.this, and the
 * script reads that state back through the lowercase methods such as getTarget, getType and
 * getAction. Feature, section and group data live in a single GeoJsonObj created in the
 * constructor. The cache callbacks and the highlight callback passed to the constructor are the
 * only way this class reports changes outward.
 */
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Converters;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;
using Jint.Native;
using Jint.Native.Object;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard {
    public class GeoJson : IGeoJson, IJsMapItemUiObject, IJsUiObject, IJsMapUiObject<ObjectInstance>, IJsInstanceWrapperCreatorProvider {
        #region Public Properties

        /// <summary>
        /// -1 means no vertex is selected. Other values count both existing vertices and the
        /// intermediate handles between them: an even index is an existing vertex and an odd one is
        /// an intermediate handle. The position index is (index + 1) / 2, so 4 gives position 2
        /// (existing) and 3 gives position 2 (intermediate).
        /// </summary>
        public int SelectedVertexIndex { get; private set; } = -1;

        /// <summary>
        /// Invoked by update() with the current feature store. When it is null, update() returns
        /// false.
        /// </summary>
        private Func<IGeoJsonObjReadOnly, bool> UpdateCache { get; set; }

        /// <summary>
        /// Invoked by rebuildCache() in the same way as UpdateCache. When it is null, the call
        /// returns false.
        /// </summary>
        private Func<IGeoJsonObjReadOnly, bool> RebuildCache { get; set; }

        /// <summary>
        /// Receives a feature id and true when a feature becomes selected, or false when it is
        /// deselected.
        /// </summary>
        private Action<string, bool> HighlightFeature { get; set; }

        /// <summary>
        /// Set by the host for the current touch or click; getEventCoordinates returns it to
        /// scripts as [longitude, latitude].
        /// </summary>
        public Coordinates? TouchCoordinates { get; set; }

        /// <summary>
        /// Identifies the feature that getTarget and getType describe when no draw action or vertex
        /// selection takes priority.
        /// </summary>
        public string TargetFeatureId { get; private set; }

        /// <summary>
        /// Null when nothing is selected. Changed only through SelectFeature and DeselectFeature.
        /// </summary>
        public string SelectedFeatureId { get; private set; }

        /// <summary>
        /// Computed once in the constructor from the configuration string and the options embedded
        /// in the GeoJSON.
        /// </summary>
        public AppearanceOptions AppearanceOptions { get; }

        public bool IsDrawEnabled => _geoJsonObj.IsDrawEnabled;

        public IGeoJsonObjReadOnly GeoJsonObj => _geoJsonObj;

        #endregion Public Properties

        #region Public methods

        #region JsMapUiObject: must-have

        /// <summary>
        /// Used for map elements. Additional processing is required to interact with JS context in such cases
        /// </summary>
        /// <param name="jsEnvironment"></param>
        public void FillContext(IJsEnvironment jsEnvironment) {
            // The context uses a cached _Value local field from GeoJson object, therefore we need to update
            // cache and then replace the context variable                    
            jsEnvironment.ChangeValueFor("thisWrapper", this);
            // Runs after ChangeValueFor, so the script assignment reads the instance that was just
            // stored under thisWrapper.
            jsEnvironment.Execute("p.this = thisWrapper;", true, true);
        }

        /// <summary>
        /// Records the target and builds a draw object that holds the current feature under
        /// "oldValue", so later edits can add "newValue" beside it. A null or unknown id still
        /// produces a draw object, but with null entries.
        /// </summary>
        public void SetTargetFeature(string id) {
            TargetFeatureId = id;
            var feature = id != null ? _geoJsonObj.GetFeature(id) : null;
            // Passing false selects the "oldValue" key, because the feature has not changed yet at
            // this point.
            _mapDrawObject = CreateMapDrawObject(feature, false);

            // Currently one attributes entity is used for both map object and target feature. Maybe, target feature
            // should have its own attributes. Currently, when the feature is added, the attributes are the same.
            // Otherwise, it equals to the map's attributes.
            attributes = feature != null ? feature.ToNestedDictionary() : null;
        }

        /// <summary>
        /// Unlike SetTargetFeature(null), which keeps a draw object with null entries, this drops
        /// the draw object completely, and attributes become null.
        /// </summary>
        public void ClearTarget() {
            TargetFeatureId = null;
            _mapDrawObject = null;
            attributes = null;
        }

        /// <summary>
        /// Clears any vertex selection on every call, even when the same feature is selected again.
        /// The highlight callback fires only when the id actually changes, and it receives only the
        /// new id with true.
        /// </summary>
        public void SelectFeature(string featureId) {
            SelectedVertexIndex = -1;
            _selectedVertexCoordinates = null;

            if (SelectedFeatureId != featureId) {
                SelectedFeatureId = featureId;

                HighlightFeature?.Invoke(featureId, true);
            }
        }

        /// <summary>
        /// Does not check the feature selection. The index follows the even/odd handle scheme
        /// described at SelectedVertexIndex.
        /// </summary>
        public void SelectFeatureVertex(int vertexIndex, Coordinates vertexCoordinates) {
            _selectedVertexCoordinates = vertexCoordinates;
            SelectedVertexIndex = vertexIndex;
        }

        /// <summary>
        /// Returns early when nothing is selected, so the highlight callback is never called with a
        /// null id.
        /// </summary>
        public void DeselectFeature() {
            if (SelectedFeatureId == null) {
                return;
            }

            // The id is kept before it is cleared, so the callback can report which feature lost
            // its selection.
            var deselectedFeatureId = SelectedFeatureId;

            SelectedFeatureId = null;
            SelectedVertexIndex = -1;
            _selectedVertexCoordinates = null;

            HighlightFeature?.Invoke(deselectedFeatureId, false);
        }

        #endregion JsMapUiObject: must-have

        #region IJsMapGeometricFeatureProvider

        /// <summary>
        /// Sets the Delete action whatever RemoveFeature returns, and leaves _mapDrawObject as it
        /// is. getTarget therefore returns whichever draw object was built last, for example the
        /// "oldValue" object from SetTargetFeature.
        /// </summary>
        public bool DeleteFeature(string id) {
            _action = MapDrawAction.Delete;

            return _geoJsonObj.RemoveFeature(id);
        }

        /// <summary>
        /// Returns the feature as nested dictionaries, or null when the store has no feature with
        /// that id.
        /// </summary>
        public IDictionary<string, object> GetFeature(string id) {
            Feature feature = _geoJsonObj.GetFeature(id);
            return feature?.ToNestedDictionary();
        }

        public void SetAction(MapDrawAction drawAction) {
            _action = drawAction;
        }

        /// <summary>
        /// Stores the feature and builds a draw object with it under "newValue". The Create action
        /// makes getTarget return that object.
        /// </summary>
        public void AddOrUpdateFeature(Feature feature) {
            _geoJsonObj.AddOrReplaceFeature(feature);
            _mapDrawObject = CreateMapDrawObject(feature);
            _action = MapDrawAction.Create;
        }

        /// <summary>
        /// Rebuilds the geometry of an existing feature from the edited coordinate list and keeps
        /// its id and properties. Each Coordinates value is passed to Position as latitude, then
        /// longitude.
        /// </summary>
        public void UpdatePoints(string id, IList<Coordinates> coordinates) {
            var feature = _geoJsonObj.GetFeature(id);
            // An unknown id is ignored without changing the draw action.
            if (feature == null) {
                return;
            }

            IGeometryObject newGeometry;

            switch (feature.Geometry) {
                case Point _:
                    // Only the first coordinate is used. An empty list makes the indexer throw.
                    newGeometry = new Point(new Position(coordinates[0].Latitude, coordinates[0].Longitude));
                    break;

                case LineString _:
                    newGeometry = new LineString(coordinates.Select(c => new Position(c.Latitude, c.Longitude)));
                    // Moves the vertex selection onto the edited coordinate list. This has an
                    // effect only when a vertex is selected.
                    UpdateSelectedVertex(coordinates);
                    break;

                case Polygon polygon:
                    // Sanitise coordinates: vertices + closing vertex
                    var positions =
                        coordinates.Select(c => new Position(c.Latitude, c.Longitude)).ToList();
                    // GeoJSON polygon rings must end on their first position. For example [A, B,
                    // C] becomes [A, B, C, A], while [A, B, C, A] is left as it is. Positions that
                    // differ by at most 1e-10 degrees count as equal. Lists with fewer than two
                    // positions are not touched.
                    if (positions.Count >= 2) {
                        var first = positions[0];
                        var last = positions[positions.Count - 1];
                        if (Math.Abs(first.Latitude - last.Latitude) > 1e-10 || Math.Abs(first.Longitude - last.Longitude) > 1e-10) {
                            positions.Add(first); // close ring
                        }
                    }

                    // Preserve existing interior rings (holes)
                    var rings = new List<LineString> { new LineString(positions) };
                    // Only the outer ring is replaced. Every ring after the first, meaning each
                    // hole, is copied from the old polygon.
                    rings.AddRange(polygon.Coordinates.Skip(1));

                    newGeometry = new Polygon(rings);
                    // The selection is read from the caller's list, not from positions, so the
                    // added closing vertex does not shift the indexes.
                    UpdateSelectedVertex(coordinates);
                    break;

                default:
                    // Multi-geometries and any other types that are not listed above throw here,
                    // and the stored feature stays unchanged.
                    throw new NotSupportedException($"Geometry type {feature.Geometry.Type} is not supported.");
            }

            // The new feature takes the old id and the same properties object, so
            // AddOrReplaceFeature stores it in place of the old one.
            var newFeature = new Feature(newGeometry, feature.Properties, id);
            _geoJsonObj.AddOrReplaceFeature(newFeature);
            // Runs only if a draw object already exists, for example one from SetTargetFeature.
            // The edited feature is then stored under "newValue" next to its "oldValue".
            _mapDrawObject?.AddOrUpdate("newValue", newFeature.ToNestedDictionary());
            _action = MapDrawAction.Update;
        }

        public IReadOnlyList<IDictionary<string, object>> GetGroups() {
            return _geoJsonObj.Groups;
        }

        public IReadOnlyList<IDictionary<string, object>> GetSections() {
            return _geoJsonObj.Sections;
        }

        /// <summary>
        /// Only for unit tests.
        /// </summary>
        /// <returns></returns>
        [Obsolete("For unit tests only", false)]
        public FeatureCollection GetFeatureCollection() {
            // Returns the collection held by the store. The attribute marks it for test use.
            return _geoJsonObj.FeatureCollection;
        }

        #endregion IJsMapGeometricFeatureProvider

        #region Methods: IJsMapUiObject

        /// <summary>
        /// Starts out equal to mapAttributes. SetTargetFeature replaces it with the target
        /// feature's dictionary or null, and ClearTarget sets it to null.
        /// </summary>
        public object attributes { get; private set; }

        /// <summary>
        /// Set once in the constructor to a JsMapObjectWrapper that carries the parent form and the
        /// raw GeoJSON data.
        /// </summary>
        public object parent { get; }

        public object getParent() {
            return parent;
        }

        public object getType() {
            // Reads the "type" of the target feature's "geometry" dictionary, for example
            // "Polygon". When there is no target, no geometry or no type, scripts get undefined.
            var geometryType = GetGeometryType(GetFeature(TargetFeatureId));

            if (geometryType == null) {
                return JsValue.Undefined;
            }

            return (JsValue)geometryType;
        }

        public object getExecType() {
            return getType();
        }

        public object getMode() {
            // "geoJson" and "geoJsonInline" are not supported exec modes for now
            return JsValue.Undefined;
        }

        public object getAction() {
            // Converts the pending action to its description text. Scripts get undefined until an
            // action has been set.
            var action = _action?.GetDescription();

            if (action == null) {
                return JsValue.Undefined;
            }

            return (JsValue)action;
        }

        public object getClientType() {
            // Not supported for non-record exec modes
            return JsValue.Undefined;
        }

        /// <summary>
        /// Reads from mapAttributes, the view data, and not from attributes, so values of the
        /// target feature are not visible here. Both a plain dictionary and a Jint object are
        /// accepted, and a missing key gives undefined.
        /// </summary>
        public object getValue(string key) {
            object value;
            if (mapAttributes is IDictionary<string, object> dictAttrs) {
                if (!dictAttrs.TryGetValue(key, out value)) {
                    return JsEngineHelper.JsUndefined;
                }
                return value;
            }
            else if (mapAttributes is ObjectInstance objInst) {
                return objInst.Get(key);
            }
            return JsEngineHelper.JsUndefined;
        }

        /// <summary>
        /// Priority order: a pending Create, Update or Delete action returns the draw object;
        /// otherwise a selected vertex returns a synthetic edit-handle feature; otherwise the
        /// target feature is returned, or null when there is none.
        /// </summary>
        public object getTarget() {
            if (IsMapDrawActionExecutes()) {
                return _mapDrawObject;
            }

            if (SelectedVertexIndex >= 0) {
                return CreateSelectedVertexTarget();
            }

            return GetFeature(TargetFeatureId);
        }

        /// <summary>
        /// The view serialized into a JS value by BuildMapAttributes. Set only in the constructor.
        /// </summary>
        public object mapAttributes { get; }

        public object getFeatures() {
            // If generic dictionary is provided to ToObject method of Jint engine instance,
            // then Jint doesn't know how to deal with it and extracts all the properties except the dictionary
            return (_geoJsonObj.Features.Select(x => x.ToNestedDictionary()).ToArray()).JsValueFromObject();
        }

        /// <summary>
        /// Features may be null before the collection has been loaded, and the null-conditional
        /// then gives null instead of throwing.
        /// </summary>
        public object getFirstFeature() {
            var firstFeature = _geoJsonObj.Features?.FirstOrDefault();
            return firstFeature?.ToNestedDictionary();
        }

        /// <summary>
        /// Looks the feature up by section and name and returns it as nested dictionaries, or null.
        /// </summary>
        public object getFeature(string section, string name) {
            var firstFeature = _geoJsonObj.GetFeature(section, name);
            return firstFeature?.ToNestedDictionary();
        }

        public bool update() {
            //Can not update collection before it is requested for the first time
            if (_geoJsonObj.Features == null) {
                return false;
            }

            // The callback decides whether anything changed. A missing callback counts as false.
            return UpdateCache?.Invoke(_geoJsonObj) ?? false;
        }

        public bool rebuildCache() {
            //Can not update collection before it is requested for the first time
            if (_geoJsonObj.Features == null) {
                return false;
            }

            return RebuildCache?.Invoke(_geoJsonObj) ?? false;
        }

        /// <summary>
        /// Only a JS array, which reaches here as object[], is converted. Any other value passes
        /// null to SetFeatures.
        /// </summary>
        public void setFeatures(object features) {
            var featureCollection = features is object[] jsFeatures
                ? jsFeatures.Select(GeoJsonExtensions.ToFeature)
                : null;

            _geoJsonObj.SetFeatures(featureCollection);
        }

        /// <summary>
        /// Replaces or inserts one feature. The return value is true only when an existing feature
        /// was found by section and id and then removed. Search attributes that are not an
        /// ExpandoObject are treated as empty, which leaves section and id null.
        /// </summary>
        public bool setFeature(object searchAttr, object feature) {
            var searchAttrsDict = new Dictionary<string, object>(searchAttr as ExpandoObject ?? new ExpandoObject());

            var section = searchAttrsDict.TryGetValue("section", out var sectionObj)
                ? sectionObj.ToString()
                : null;
            // "key" wins. "id" is read only when "key" is missing, because || stops at the first
            // successful lookup.
            var id = searchAttrsDict.TryGetValue("key", out var keyObj)
                     || searchAttrsDict.TryGetValue("id", out keyObj)
                ? keyObj.ToString()
                : null;
            var isFeatureExisted = false;

            // The lookup uses both section and id, but removal uses the id alone.
            if (_geoJsonObj.GetFeature(section, id) is not null) {
                isFeatureExisted = _geoJsonObj.RemoveFeature(id);
            }

            // The new feature is added whether or not an old one existed, so a plain insert
            // returns false.
            var newFeature = GeoJsonExtensions.ToFeature(feature);
            _geoJsonObj.AddOrReplaceFeature(newFeature);

            return isFeatureExisted;
        }

        /// <summary>
        /// A JS object built once by BuildOptions and returned unchanged by getOptions.
        /// </summary>
        public object options { get; }

        public object getOptions() {
            return options;
        }

        /// <summary>
        /// GeoJSON order is longitude first, so the stored latitude and longitude are swapped when
        /// building the array.
        /// </summary>
        public object getEventCoordinates() {
            return TouchCoordinates.HasValue 
                ? (new[] { TouchCoordinates.Value.Longitude, TouchCoordinates.Value.Latitude }).JsValueFromObject() 
                : JsValue.Undefined;
        }

        /// <summary>
        /// Creates or replaces a group and returns its completed attribute dictionary. Null input
        /// returns null. Input that is not an ExpandoObject becomes an empty dictionary and then
        /// fails the required-attribute check.
        /// </summary>
        public object addGroup(object groupArg) {
            if (groupArg == null) {
                return null;
            }

            var groupAttrsDict = new Dictionary<string, object>(groupArg as ExpandoObject ?? new ExpandoObject());

            var section = groupAttrsDict.TryGetValue("section", out var sectionObj) ? sectionObj.ToString() : null;
            var name = groupAttrsDict.TryGetValue("name", out var nameObj) ? nameObj.ToString() : null;

            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Group attributes 'section' and 'name' are required");
            }

            // Ensure the section exists before adding the group
            AddSectionIfAbsent(section);

            // Defaults never overwrite values the caller supplied. A group without an "id" gets
            // its "name" as id.
            FillGroupMissingDefaultProperties(groupAttrsDict);
            _geoJsonObj.AddOrReplaceGroup(groupAttrsDict);

            return groupAttrsDict;
        }

        /// <summary>
        /// The argument is cast directly, so input that is not an IDictionary&lt;string, object&gt;
        /// throws InvalidCastException. A section plus either an id or a name is required.
        /// </summary>
        public object getGroup(object searchAttrsArg) {
            if (searchAttrsArg == null) {
                return JsValue.Undefined;
            }

            var searchAttrsDict = (IDictionary<string, object>)searchAttrsArg;

            var section = searchAttrsDict.TryGetValue("section", out var sectionObj) ? sectionObj.ToString() : null;
            var id = searchAttrsDict.TryGetValue("id", out var idObj) ? idObj.ToString() : null;
            var name = searchAttrsDict.TryGetValue("name", out var nameObj) ? nameObj.ToString() : null;

            if (string.IsNullOrWhiteSpace(section) || (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(name))) {
                throw new ArgumentException("getGroup: search attributes 'section' and ('name' or 'id') are required");
            }

            var group = _geoJsonObj.GetGroup(section, id, name);
            return group ?? (object)JsValue.Undefined;
        }

        /// <summary>
        /// Moves a JS feature object into a group by rewriting its "section" and "group"
        /// properties. The feature is identified by id or name, and the group by section plus id or
        /// name.
        /// </summary>
        public void adjustFeatureGroup(ObjectInstance featureArg, object groupAttrsArg) {
            var featureProperties = featureArg.ToObject() as IDictionary<string, object>;

            object featureIdObj = null;
            object featureNameObj = null;
            var id = featureProperties?.TryGetValue("id", out featureIdObj) ?? false
                ? featureIdObj.ToString()
                : null;
            var name = featureProperties?.TryGetValue("name", out featureNameObj) ?? false
                ? featureNameObj.ToString()
                : null;
            if (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("adjustFeatureGroup: valid feature object should be specified");
            }

            var groupProperties = groupAttrsArg as IDictionary<string, object>;
            object groupSectionObj = null;
            object groupIdObj = null;
            object groupNameObj = null;
            var section = ((groupAttrsArg as IDictionary<string, object>)?.TryGetValue("section", out groupSectionObj) ?? false)
                ? groupSectionObj.ToString()
                : null;
            var groupId = groupProperties?.TryGetValue("id", out groupIdObj) ?? false
                ? groupIdObj.ToString()
                : null;
            var groupName = groupProperties?.TryGetValue("name", out groupNameObj) ?? false
                ? groupNameObj.ToString()
                : null;
            if (string.IsNullOrWhiteSpace(section) || (string.IsNullOrWhiteSpace(groupId) && string.IsNullOrWhiteSpace(groupName))) {
                throw new ArgumentException("adjustFeatureGroup: valid group object should be specified");
            }

            // featureProperties cannot be null here, because a null dictionary leaves both id and
            // name null and the check above throws.
            var properties = featureProperties.TryGetValue("properties", out var propatiesObj)
                ? (propatiesObj as IDictionary<string, object> ?? new Dictionary<string, object>())
                : new Dictionary<string, object>();

            // Features without a "section" property are looked up in the "default" section.
            var currentSection = properties.TryGetValue("section", out var currentSectionObj) ? currentSectionObj.ToString() : "default";
            // The id is preferred over the name. When the stored feature exists, its own
            // Properties dictionary receives the writes below; otherwise the JS object's
            // properties are used.
            var newProperties = _geoJsonObj.GetFeature(currentSection, id == null ? name : id)?.Properties ?? properties;

            newProperties["section"] = section;
            // The group id is preferred over the group name, for example { id: "g1", name: "Roads"
            // } gives "g1".
            newProperties["group"] = groupId == null ? groupName : groupId;
            var jsProperties = JsEngineHelper.JsValueFromObject(newProperties);
            // The updated properties are written back onto the script's feature object as a new JS
            // value.
            featureArg.Set("properties", jsProperties);
        }

        /// <summary>
        /// Creates or replaces a section and returns its attributes. An ExpandoObject matches the
        /// IDictionary cast, while any other type becomes an empty dictionary and fails the "name"
        /// check.
        /// </summary>
        public object addSection(object sectionArg) {
            if (sectionArg == null) {
                return null;
            }

            // Robust normalization: handle dictionary and ExpandoObject
            var sectionAttrsDict =
                sectionArg as IDictionary<string, object> ??
                new Dictionary<string, object>();

            var name = sectionAttrsDict.TryGetValue("name", out var nameObj) ? nameObj.ToString() : null;
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("Section attribute 'name' is required");
            }

            // Fills in defaults only for missing keys, so a caller-supplied "id" or "color" is
            // kept.
            FillSectionMissingDefaultProperties(sectionAttrsDict);
            _geoJsonObj.AddOrReplaceSection(sectionAttrsDict);

            return sectionAttrsDict;
        }

        public object getSection(object searchAttrsArg) {
            if (searchAttrsArg == null) {
                return JsValue.Undefined;
            }

            // Robust normalization: handle dictionary and ExpandoObject
            var searchAttrsDict =
                searchAttrsArg as IDictionary<string, object> ??
                new Dictionary<string, object>();
            var id = searchAttrsDict.TryGetValue("id", out var idObj) ? idObj.ToString() : null;
            var name = searchAttrsDict.TryGetValue("name", out var nameObj) ? nameObj.ToString() : null;
            var section = searchAttrsDict.TryGetValue("section", out var sectionObj) ? sectionObj.ToString() : null;

            // The search succeeds as long as at least one of id, name or section is given.
            if (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(section)) {
                throw new ArgumentException("getSection: search attributes 'section' or 'name' are required");
            }

            // When both are given, "section" takes precedence over "name" for the name argument.
            var sectionResult = _geoJsonObj.GetSection(id, section ?? name);
            return sectionResult ?? (object)JsValue.Undefined;
        }

        /// <summary>
        /// Moves a JS feature object into a section by name. Its group is reset to "default",
        /// whatever group it had before.
        /// </summary>
        public void adjustFeatureSection(ObjectInstance featureArg, object sectionAttrsArg) {
            var featureProperties = featureArg.ToObject() as IDictionary<string, object>;
            object featureIdObj = null;
            object featureNameObj = null;
            var id = featureProperties?.TryGetValue("id", out featureIdObj) ?? false
                ? featureIdObj.ToString()
                : null;
            var name = featureProperties?.TryGetValue("name", out featureNameObj) ?? false
                ? featureNameObj.ToString()
                : null;

            if (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("adjustFeatureSection: valid feature object should be specified");
            }

            object sectionNameObj = null;
            // Only the section's "name" is read. Any id or other attributes of the section
            // argument are ignored.
            var sectionName = (sectionAttrsArg as IDictionary<string, object>)?.TryGetValue("name", out sectionNameObj) ?? false
                ? sectionNameObj.ToString()
                : null;

            if (string.IsNullOrWhiteSpace(sectionName)) {
                throw new ArgumentException("adjustFeatureSection: valid section object should be specified");
            }

            var properties = featureProperties.TryGetValue("properties", out var propatiesObj)
                ? (propatiesObj as IDictionary<string, object> ?? new Dictionary<string, object>())
                : new Dictionary<string, object>();

            var currentSection = properties.TryGetValue("section", out var currentSectionObj) ? currentSectionObj.ToString() : "default";
            // Looks up the stored feature in its current section, with "default" when absent, by
            // id or else name. Its properties are used when found, and the passed object's
            // properties otherwise.
            var newProperties = _geoJsonObj.GetFeature(currentSection, id == null ? name : id)?.Properties ?? properties;

            newProperties["section"] = sectionName;
            newProperties["group"] = "default";
            var jsProperties = JsEngineHelper.JsValueFromObject(newProperties);
            featureArg.Set("properties", jsProperties);
        }

        /// <summary>
        /// A call without a flag means select.
        /// </summary>
        public void setSelected(object features) {
            setSelected(features, true);
        }

        /// <summary>
        /// Only the first element of the array is used. Its "key" is preferred over "id". A null
        /// flag or true selects; any other value, including a non-bool such as 1, deselects, and
        /// only when that feature is the one selected.
        /// </summary>
        public void setSelected(object features, object selected) {
            // A non-array value gets past this check but fails the next one, because the cast to
            // object[] yields null.
            if (features == null || features is object[] { Length: 0 }) {
                throw new ArgumentException("setSelected: valid features array should be specified");
            }

            var featureAttrs = (features as object[])?[0] as IDictionary<string, object>;
            if (featureAttrs == null || !(featureAttrs.TryGetValue("key", out var id) || featureAttrs.TryGetValue("id", out id)) || string.IsNullOrWhiteSpace(id?.ToString())) {
                throw new ArgumentException("setSelected: valid features array should be specified");
            }

            var featureId = id.ToString();

            // Example: selected = false while a different feature is selected does nothing, so the
            // other selection is kept.
            if (selected == null || (selected is bool && (bool)selected)) {
                SelectFeature(featureId);
            }
            else {
                if (SelectedFeatureId == featureId) {
                    DeselectFeature();
                }
            }
        }

        /// <summary>
        /// With nothing selected, scripts get an empty JS array. Otherwise a one-element array
        /// holds the selected feature, and the call throws when that id no longer exists in the
        /// store.
        /// </summary>
        public object getSelected() {
            if (string.IsNullOrWhiteSpace(SelectedFeatureId)) {
                return (new object[] { }).JsValueFromObject();
            }

            var feature = GetFeature(SelectedFeatureId);
            if (feature == null) {
                throw new ArgumentException("getSelected: feature with id " + SelectedFeatureId + " is not found");
            }

            return new object[] { feature };
        }

        /// <inheritdoc />
        public void SetInstanceWrapperCreator(IJsInstanceWrapperCreator instanceWrapperCreator) {
            // Needed before the parent form's getRecord can return a record. Until then, getRecord
            // yields undefined.
            _instanceWrapperCreator = instanceWrapperCreator;
        }

        #endregion Methods: IJsMapUiObject

        #endregion Public methods

        #region Implementation

        /// <summary>
        /// For GeoJson constructor
        /// </summary>
        /// <param name="geoJson">GeoJson</param>
        /// <param name="view">The view data</param>
        /// <param name="appearanceOptions">Appearance options embedded into the client JSON configuration</param>
        /// <param name="objectController">Custom Object controller</param>
        public GeoJson(
            string geoJson, CustomView view, string appearanceOptions,
            Func<IGeoJsonObjReadOnly, bool> updateCache, Func<IGeoJsonObjReadOnly, bool> rebuildCache,
            Action<string, bool> highlightFeature, ICustomObjectController objectController,
            CustomForm parentForm, CustomInstance parentInstance) {
            // Must come first: MergeAppearanceOptions and BuildOptions both read options and the
            // draw flag from the parsed object.
            _geoJsonObj = new GeoJsonObj(geoJson);

            RebuildCache = rebuildCache;
            UpdateCache = updateCache;
            HighlightFeature = highlightFeature;
            _objectController = objectController;

            mapAttributes = BuildMapAttributes(view);
            // Until SetTargetFeature is called, attributes and mapAttributes refer to the same
            // view data.
            attributes = mapAttributes;

            AppearanceOptions = MergeAppearanceOptions(appearanceOptions);
            options = BuildOptions(view, appearanceOptions);

            // The wrapper gives scripts access to the parent form and to the raw GeoJSON parsed
            // again from the original string, separate from _geoJsonObj.
            parent = new JsMapObjectWrapper(this) {
                parent = CreateParentFormWrapper(parentForm, parentInstance)
                , data = JsEngineHelper.JsValueFromJson(geoJson)
            };
        }

        /// <summary>
        /// Returns undefined unless both the form and the instance are given. getRecord is resolved
        /// only when it is called, so a creator set later through SetInstanceWrapperCreator still
        /// takes effect.
        /// </summary>
        private object CreateParentFormWrapper(CustomForm parentForm, CustomInstance parentInstance) {
            if (parentForm == null || parentInstance == null) {
                return JsEngineHelper.JsUndefined;
            }

            var parentFormWrapper = JsEngineHelper.JsValueFromObject(parentForm);

            JsEngineHelper.AddFunction(parentFormWrapper, "getRecord", () => {
                return CreateRecordWrapper(parentInstance);
            });

            return parentFormWrapper;
        }

        private object CreateRecordWrapper(CustomInstance instance) {
            // Without a creator, getRecord yields undefined.
            if (_instanceWrapperCreator == null) {
                return JsEngineHelper.JsUndefined;
            }

            // The record wrapper is created from the instance's CoId and CiId on each getRecord
            // call.
            var recordWrapper = _instanceWrapperCreator.Create(instance.CoId, instance.CiId);
            var result = new JsPlasticineRecordWrapper(_objectController, recordWrapper, true);
            return JsEngineHelper.JsValueFromObject(result);
        }

        /// <summary>
        /// A JSON round trip through CustomViewTypeConverter turns the view into a plain dictionary
        /// before it is converted to a JS value.
        /// </summary>
        private object BuildMapAttributes(CustomView view) {
            return JsonConvert.DeserializeObject<IDictionary<string, object>>(
                    JsonConvert.SerializeObject(view, new CustomViewTypeConverter()))
                .JsValueFromObject();
        }

        /// <summary>
        /// Starts from the configuration string, or from defaults when it is null or empty, and
        /// then merges in options stored inside the GeoJSON. The draw flag always comes from the
        /// GeoJSON.
        /// </summary>
        private AppearanceOptions MergeAppearanceOptions(string appearanceOptions) {
            var result = string.IsNullOrEmpty(appearanceOptions)
                ? new AppearanceOptions()
                : new AppearanceOptions(appearanceOptions);

            if (_geoJsonObj.Options != null) {
                result.MergeWith(_geoJsonObj.Options);
            }

            result.IsDrawEnabled = _geoJsonObj.IsDrawEnabled;

            return result;
        }

        /// <summary>
        /// Null gives an empty JS object and a whitespace-only string gives "{}". The "exec_by"
        /// option ({type: "main_view", alias}) and the "draw" option ({enable}) are added only when
        /// the configuration does not define them.
        /// </summary>
        private object BuildOptions(CustomView view, string appearanceOptions) {
            if (appearanceOptions == null) {
                return JsEngineHelper.JsEmptyObject;
            }

            var result = (appearanceOptions.Trim().Length == 0 ? "{}" : RemoveIncorrectJsonSymbols(appearanceOptions)).JsValueFromJson();

            var optionName = "exec_by";
            if (result.Get(optionName) == JsValue.Undefined) {
                var optionValue = new Dictionary<string, object> {
                    {"type", "main_view"},
                    {"alias", view?.Alias ?? string.Empty}
                };
                result = JsEngineHelper.AddProperty(result, optionName, optionValue);
            }

            optionName = "draw";
            if (result.Get(optionName) == JsValue.Undefined) {
                var optionValue = new Dictionary<string, object> {
                    {"enable", _geoJsonObj.IsDrawEnabled}
                };
                result = JsEngineHelper.AddProperty(result, optionName, optionValue);
            }

            return result;
        }

        /// <summary>
        /// Removes every whitespace character, including those inside string values, every literal
        /// backslash-n pair and every backslash, then strips one surrounding pair of quotes.
        /// Example: "{\"a\": 1}" written with its outer quotes becomes {"a":1}.
        /// </summary>
        private static string RemoveIncorrectJsonSymbols(string json) {
            if (json == null) {
                return null;
            }

            var trimmedJson = Regex.Replace(json, @"\s", "").Replace("\\n", "").Replace("\\", "");
            if (trimmedJson.Length >= 2 && trimmedJson.StartsWith("\"") && trimmedJson.EndsWith("\"")) {
                trimmedJson = trimmedJson.Substring(1, trimmedJson.Length - 2);
            }

            return trimmedJson;
        }

        private bool IsMapDrawActionExecutes() {
            // Null and any other MapDrawAction value return false, which lets getTarget fall
            // through to the vertex or feature target.
            return _action is MapDrawAction.Create or MapDrawAction.Update or MapDrawAction.Delete;
        }

        /// <summary>
        /// Does nothing when no vertex is selected. An odd (intermediate) index is moved to the
        /// next even one. Example: index 3 becomes 4, and the stored coordinates become
        /// coordinates[(4 + 1) / 2], which is coordinates[2].
        /// </summary>
        private void UpdateSelectedVertex(IList<Coordinates> coordinates) {
            if (SelectedVertexIndex < 0) {
                return;
            }

            if (SelectedVertexIndex % 2 != 0) {
                SelectedVertexIndex++;
            }

            _selectedVertexCoordinates = coordinates[(SelectedVertexIndex + 1)/2];
        }

        /// <summary>
        /// Builds a Point feature that describes the selected handle. The position index is (index
        /// + 1) / 2, and an even index is reported as "existing" while an odd one is reported as
        /// "intermediate". Coordinates are added only when they are known, in longitude-latitude
        /// order.
        /// </summary>
        private IDictionary<string, object> CreateSelectedVertexTarget() {
            var properties = new Dictionary<string, object> {
                ["guideType"] = "editHandle",
                ["positionIndexes"] = new[] {
                    (SelectedVertexIndex + 1) / 2
                },
                ["featureIndex"] = _geoJsonObj.GetFeatureIndex(SelectedFeatureId),
                ["editHandleType"] = SelectedVertexIndex % 2 == 0 ? "existing" : "intermediate"
            };

            var geometry = new Dictionary<string, object> {
                ["type"] = "Point"
            };

            if (_selectedVertexCoordinates.HasValue) {
                geometry["coordinates"] = new[] {
                    _selectedVertexCoordinates.Value.Longitude,
                    _selectedVertexCoordinates.Value.Latitude
                };
            }
            return new Dictionary<string, object> {
                ["type"] = "Feature",
                ["properties"] = properties,
                ["geometry"] = geometry
            };
        }

        private static string GetGeometryType(object feature) {
            // Matches only a concrete Dictionary<string, object>. Any other input, or a missing
            // "geometry" or "type", gives null.
            return (feature as Dictionary<string, object>)?.TryGetValue("geometry", out var geometry) == true && geometry is IDictionary<string, object> geometryDictionary
                ? geometryDictionary.TryGetValue("type", out var type) ? type.ToString() : null
                : null;
        }

        /// <summary>
        /// The key is "newValue" for added or changed features and "oldValue" for the untouched
        /// target. A null feature yields null for both the value and the type.
        /// </summary>
        private IDictionary<string, object> CreateMapDrawObject(Feature feature, bool isNewValue = true) {
            var key = isNewValue ? "newValue" : "oldValue";
            var jsGeoType = ToMapDrawType(feature?.Geometry.Type.ToString());

            return new Dictionary<string, object> {
                [key] = feature?.ToNestedDictionary(),
                ["type"] = jsGeoType
            };
        }

        private string ToMapDrawType(string geometryType) {
            var lowerConvertedType = geometryType?.ToLower();
            // Lowercases the type name, with one exception: "LineString" becomes "lineString". For
            // example "Polygon" becomes "polygon".
            return lowerConvertedType == "linestring" ? "lineString" : lowerConvertedType;
        }

        private void AddSectionIfAbsent(string section) {
            // The section name is passed as the id argument. Sections created with defaults have
            // an id equal to their name, so those are found.
            var existingSection = _geoJsonObj.GetSection(section, null);
            if (existingSection != null) {
                return;
            }

            var sectionAttrsDict = CreateSectionWithDefaults(section);
            _geoJsonObj.AddOrReplaceSection(sectionAttrsDict);
        }

        private static IDictionary<string, object> CreateSectionWithDefaults(string name) {
            var section = new Dictionary<string, object> {
                { "name", name }
            };
            FillSectionMissingDefaultProperties(section);
            return section;
        }

        private static void FillSectionMissingDefaultProperties(IDictionary<string, object> section) {
            // Throws KeyNotFoundException when "name" is missing. Both callers guarantee it before
            // calling.
            TryAdd(section, "id", section["name"]);
            TryAdd(section, "color", "#000000");
            TryAdd(section, "icon-color", "#000000");
            TryAdd(section, "selected", true);
            TryAdd(section, "expand", true);
            TryAdd(section, "p-legend", 1);
            TryAdd(section, "content", new Dictionary<string, object> { { "include", false } });
            TryAdd(section, "cnt", new Dictionary<string, object> { { "show", true } });
        }

        /// <summary>
        /// Adds the key only when it is absent and reports whether it was added, so existing values
        /// are never replaced.
        /// </summary>
        private static bool TryAdd(IDictionary<string, object> dictionary, string key, object value) {
            if (dictionary == null) {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (dictionary.ContainsKey(key)) {
                return false;
            }

            dictionary.Add(key, value);
            return true;
        }

        private static void FillGroupMissingDefaultProperties(IDictionary<string, object> group) {
            // Uses the same defaults as sections, with the id taken from the group's "name".
            TryAdd(group, "id", group["name"]);
            TryAdd(group, "color", "#000000");
            TryAdd(group, "icon-color", "#000000");
            TryAdd(group, "selected", true);
            TryAdd(group, "expand", true);
            TryAdd(group, "p-legend", 1);
            TryAdd(group, "content", new Dictionary<string, object> { { "include", false } });
            TryAdd(group, "cnt", new Dictionary<string, object> { { "show", true } });
        }

        #endregion Implementation

        #region Private Fields

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJson>();

        /// <summary>
        /// The single store for features, sections, groups, options and the draw flag. Every query
        /// and edit in this class goes through it.
        /// </summary>
        private readonly IGeoJsonObj _geoJsonObj;

        private readonly ICustomObjectController _objectController;
        /// <summary>
        /// Null until SetInstanceWrapperCreator is called.
        /// </summary>
        private IJsInstanceWrapperCreator _instanceWrapperCreator;

        /// <summary>
        /// Null until the first edit or SetAction call. While it holds Create, Update or Delete,
        /// getTarget returns the draw object.
        /// </summary>
        private MapDrawAction? _action;

        // A wrapper for map pointer (map itself, existing point or current vertex being added)
        private IDictionary<string, object> _mapDrawObject;
        /// <summary>
        /// Last known position of the selected vertex. It is cleared whenever the feature selection
        /// changes.
        /// </summary>
        private Coordinates? _selectedVertexCoordinates;

        #endregion Private Fields
    }
}
