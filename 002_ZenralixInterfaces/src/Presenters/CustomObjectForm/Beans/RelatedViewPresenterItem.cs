/*
 * Describes one related view shown on a custom object form. It holds the ids of its object, parent
 * object and instance, view, form and field, plus an item count, view name, status and available
 * actions. Unlike the reference-to-list item, it has no required, visible or enabled flags.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	public class RelatedViewPresenterItem
	{
		public long Id { get; set; }

		public int CoId { get; set; }

        public string CoAlias { get; set; }

        public int ParentCoId { get; set; }

        public int ViewId { get; set; }
        
        public int ParentCiId { get; set; }
        
        public int Count { get; set; }

        public string ViewName { get; set; }

        public RelatedItemStatuses Status { get; set; }

        public int FormId { get; set; }

        public int FieldId { get; set; }

        public IList<CustomActionPresenterItem> Actions { get; set; }
    }
}
