/*
 * Where a notification points, a view or a form, stored as a byte.
 */
using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;

public enum NotificationInstanceTarget : byte {
	[Description("view")] View = 0x00,
	[Description("form")] Form = 0x01
}
