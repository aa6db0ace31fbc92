/*
 * One row of the new-event table: a header, its value, an edit flag and the input type.
 */
namespace Zenralix.Interfaces.Presenters.CreateNewEvent.Beans
{
	public class CreateNewEventTableItem
	{
		public string Header { get; set; }

		public string Value { get; set; }

		public bool CanEdit { get; set; }

		public FieldInputType FieldType { get; set; }
	}
}
