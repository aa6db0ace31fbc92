/*
 * Describes one reference-to-list field on a custom object form. It holds the field, form, object
 * and view ids that locate the list, its parent object and instance, an item count and view name,
 * flags for required, visible and enabled, and the actions offered on it.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	public class ReferenceToListPresenterItem
	{
		/// <summary>
		/// Id is a long, while every other identifier here is an int.
		/// </summary>
		public long Id { get; set; }

		public int FieldId { get; set; }
        
        public int FormId { get; set; }

        public int CoId { get; set; }

        public string CoAlias { get; set; }

        public int ParentCoId { get; set; }

        public int ParentCiId { get; set; }

        public int ViewId { get; set; }

        public int InstanceId { get; set; }

        public int Count { get; set; }

        public string ViewName { get; set; }

        public bool IsRequired { get; set; }

        public bool IsVisible { get; set; }

        public bool IsEnabled { get; set; }

        public IList<CustomActionPresenterItem> Actions { get; set; }
    }
}
