/*
 * Mutable, attribute-free counterpart of a record's identity, parent links and inserted flag, with
 * its field values held as a list of CustomFieldValueHolder entries.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	public class CustomInstanceValueHolder
	{
		public int Id { get; set; }

		public int CoId { get; set; }

		public int InitialCiId { get; set; }

		public int CreatedViewId { get; set; }

		public int ParentCoId { get; set; }

		public int ParentCiId { get; set; }

		public int ParentFieldId { get; set; }

		public IList<CustomFieldValueHolder> DynamicParamsValueHolders { get; set; }

		public bool Inserted { get; set; }
	}
}
