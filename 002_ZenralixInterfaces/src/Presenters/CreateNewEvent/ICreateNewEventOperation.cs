namespace Zenralix.Interfaces.Presenters.CreateNewEvent
{
	/// <summary>
	/// The operation that creates a new event; it has no members yet and is only bound for
	/// dependency injection.
	/// </summary>
	public interface ICreateNewEventOperation
	{
	}
}
