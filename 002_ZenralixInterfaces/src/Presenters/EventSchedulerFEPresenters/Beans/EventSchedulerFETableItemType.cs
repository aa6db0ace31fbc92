/*
 * Unknown is first, so it is 0 and the default value.
 */
namespace Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans
{
	public enum EventSchedulerFETableItemType
	{
		Unknown,
		Date,
		Time,
		Set,
		Enum,
		Numeric,
		Check,
		Text,
		Inventory,
		Media
	}
}
