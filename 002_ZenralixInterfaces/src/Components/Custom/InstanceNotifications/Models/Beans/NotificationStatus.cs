using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;

/// <summary>
/// Stored as a byte; Unread is 0.
/// </summary>
public enum NotificationStatus : byte {
	[Description("Unread")] Unread = 0x00,
	[Description("Read")] Read = 0x01,

	/// <summary>
	/// Another spelling of Unread; it repeats Unread's description, which is what gets stored.
	/// </summary>
	[Description("Unread")] NotRead = Unread
}
