/*
 * Gathers map layers under a group name with a sort order; CustomInstanceMapViewSorted holds a
 * list of these under its data key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

[DataContract]
public class MapGroup {
    private const string KeyGroup = "group";
    private const string KeyOrder = "order";
    private const string KeyItems = "items";

    [DataMember(Name = KeyGroup)]
    private string _name;
    public string Name { get => _name; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyOrder)]
    private int _order;
    public int Order { get => _order; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyItems)]
    private IList<MapLayer> _layers;
    /// <summary>
    /// Layers is not created on read, so it stays null when the items key is absent or when the
    /// parameterless constructor was used.
    /// </summary>
    public IList<MapLayer> Layers { get => _layers; set => throw new InvalidOperationException(); }

    public MapGroup() {}
    /// <summary>
    /// Sets the private fields directly, since every property setter throws. The layers list is
    /// kept by reference, not copied.
    /// </summary>
    public MapGroup(string name, int order, IList<MapLayer> layers) {
        _name = name;
        _order = order;
        _layers = layers;
    }
    
}
