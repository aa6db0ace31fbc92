/*
 * Kinds of instance cache, stored as a byte; Auto is zero.
 */
namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans;

public enum InstanceCacheType : byte {
	Auto = 0x00,
	Manual = 0x64
}
