/*
 * An event payload holding a single settable message text; it does not derive from
 * System.EventArgs.
 */
namespace Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;

public class CustomObjectSynchronisationServiceEventArgs
{
	public string Message { get; set; }
	
	public CustomObjectSynchronisationServiceEventArgs()
	{
	}
	
	public CustomObjectSynchronisationServiceEventArgs(string message)
	{
		this.Message = message;
	}
}
