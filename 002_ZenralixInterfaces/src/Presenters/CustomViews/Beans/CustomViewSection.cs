/*
 * Groups the field items of one custom-view entry with the instance, object, view, parent object
 * and parent instance ids that place it. It also holds custom actions, attachments, a sort field,
 * instance status, and flags for notification, error, no-sync, form opening and locking.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CustomViews.Beans
{
	public class CustomViewSection
	{
		public IList<CustomViewItem> SectionItems { get; set; }

		public int InstanceId { get; set; }

		public int ObjectId { get; set; }

		public int ViewId { get; set; }

		public int ParentCoId { get; set; }

		public int ParentCiId { get; set; }

		public IList<CustomActionPresenterItem> CustomActionPresenterItems { get; set; }

		public bool IsNotified { get; set; }

		public bool IsError { get; set; }

		public bool IsNoSync { get; set; }

		public bool CanOpenForm { get; set; }

		public CustomInstanceStatuses CustomInstanceStatus { get; set; }

		public IList<CustomAttachmentItem> Attachments { get; set; }

		public string SortField { get; set; }

		public bool IsLocked { get; set; }
	}
}
