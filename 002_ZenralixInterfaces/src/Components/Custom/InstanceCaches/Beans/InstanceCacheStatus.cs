/*
 * States of an instance cache; Sync is the default zero value.
 */
namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans;

public enum InstanceCacheStatus {
	Sync = 0,
	Loading = 1
}
