/*
 * Exposes a map UI object to scripts in the IJsUiObject shape, forwarding nearly every call to the
 * wrapped map. parent and data are settable slots that start as the script engine's undefined.
 * getClientType and mapAttributes yield undefined, while attributes returns the map's own
 * mapAttributes. The only logic of its own is getFeature(object), which turns a script argument
 * object into section and key strings before delegating to the two-string overload.
 */
using System.Collections.Generic;
using System.Dynamic;
using Jint.Native;
using Jint.Native.Object;
using Jint.Native.Symbol;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard;

public class JsMapObjectWrapper : IJsUiObject
{
    private readonly IJsMapUiObject<ObjectInstance> _map;
    
    /// <summary>
    /// Starts as undefined rather than null, so scripts see undefined until a parent is assigned.
    /// </summary>
    public object parent { get; set; } = JsValue.Undefined;
    public object data { get; set; } = JsValue.Undefined;

    public JsMapObjectWrapper(IJsMapUiObject<ObjectInstance> map)
    {
        _map = map;
    }

    public object attributes => _map.mapAttributes;

    public object getParent()
    {
        return parent;
    }

    public object getType()
    {
        return _map.getType();
    }

    public object getExecType()
    {
        return _map.getExecType();
    }

    public object getMode()
    {
        return _map.getMode();
    }

    public object getAction()
    {
        return _map.getAction();
    }

    public object getClientType()
    {
        return JsValue.Undefined;
    }

    public object getValue(string key)
    {
        return _map.getValue(key);
    }

    /// <summary>
    /// The wrapper's own mapAttributes is undefined; the map's values are reached through
    /// attributes instead.
    /// </summary>
    public object mapAttributes => JsValue.Undefined;

    public object getFeatures()
    {
        return _map.getFeatures();
    }

    public object getFeature()
    {
        // A null first feature is turned into undefined for the script.
        return _map.getFirstFeature() ?? JsValue.Undefined;
    }

    public object getFeature(object args)
    {
        // Any argument that is not an ExpandoObject, including null, is treated as empty, leaving
        // both section and key null.
        var dict = new Dictionary<string, object>(args as ExpandoObject ?? new ExpandoObject());
        var section = dict.TryGetValue("section", out var section1)
            ? section1.ToString()
            : null;
        // "key" wins over "id": {section: "a", id: 5} gives section "a" and key "5", while {key:
        // "k", id: 5} gives key "k".
        var key = (dict.TryGetValue("key", out var key1) || dict.TryGetValue("id", out key1))
            ? key1.ToString()
            : null;
        // The key is passed as the name argument, and a null result becomes undefined.
        return getFeature(section: section, name: key) ?? JsEngineHelper.JsUndefined;
    }

    public object getFeature(string section, string name)
    {
        return _map.getFeature(section, name);
    }

    public bool update()
    {
        return _map.update();
    }

    public bool rebuildCache()
    {
        return _map.rebuildCache();
    }

    public void setFeatures(object features)
    {
        _map.setFeatures(features);
    }

    public bool setFeature(object feature)
    {
        // Passes null search attributes, leaving the choice of feature to the map.
        return _map.setFeature(null, feature);
    }

    public bool setFeature(object searchAttr, object feature)
    {
        return _map.setFeature(searchAttr, feature);
    }

    public object options => _map.options;
    /// <summary>
    /// Returns the same value as the options property.
    /// </summary>
    public object getOptions() => _map.options;

    public object addGroup(object group)
    {
        return _map.addGroup(group);
    }

    public object getGroup(object searchAttrs)
    {
        return _map.getGroup(searchAttrs);
    }

    public void adjustFeatureGroup(ObjectInstance feature, object groupAttrs)
    {
        _map.adjustFeatureGroup(feature, groupAttrs);
    }

    public object addSection(object section)
    {
        return _map.addSection(section);
    }

    public object getSection(object searchAttrs)
    {
        return _map.getSection(searchAttrs);
    }

    public void adjustFeatureSection(ObjectInstance feature, object sectionAttrs)
    {
        _map.adjustFeatureSection(feature, sectionAttrs);
    }

    public void setSelected(object features)
    {
        _map.setSelected(features);
    }

    public void setSelected(object features, object selected)
    {
        _map.setSelected(features, selected);
    }

    public object getSelected()
    {
        return _map.getSelected();
    }
}
