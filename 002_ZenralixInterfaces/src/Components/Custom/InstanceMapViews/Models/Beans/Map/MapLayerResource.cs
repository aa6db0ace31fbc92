namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

/// <summary>
/// Unknown is 4, not 0.
/// </summary>
public enum MapLayerResource : byte {
	Site = 0,
	User = 1,
	Custom = 2,
	Kmz = 3,
	Unknown = 4,

	/// <summary>
	/// Older spelling: a layer of custom object records.
	/// </summary>
	Instances = Custom
}
