/*
 * An exception type that carries only a message and adds no members of its own.
 */
namespace Zenralix.Interfaces.Components.JsEnvironments.Beans;

public class CancelActionException : System.Exception
{
	public CancelActionException(string message) : base(message)
	{
	}
}
