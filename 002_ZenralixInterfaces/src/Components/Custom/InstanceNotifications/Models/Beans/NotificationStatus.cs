using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;

/// <summary>
/// Stored as a byte; Unread is 0.
/// </summary>
public enum NotificationStatus : byte {
	[Description("Unread")] Unread = 0x00,
	[Description("Read")] Read = 0x01
}
