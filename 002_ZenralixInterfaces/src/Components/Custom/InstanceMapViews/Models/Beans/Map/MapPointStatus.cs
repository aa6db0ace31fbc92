namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;

/// <summary>
/// Sync state of a map point.
/// </summary>
public enum MapPointStatus : byte {
	Synchronized = 0,
	NotSynchronized = 1,
	Error = 2,
	Deleted = 3,

	/// <summary>
	/// Record changed both locally and on the server.
	/// </summary>
	Conflicted = 4,

	// Older spellings.
	Actual = Synchronized,
	Outdated = NotSynchronized
}
