namespace Zenralix.Interfaces.Components.Globals.CustomEventArgs
{
	/// <summary>
	/// Stage of a long-running process reported through ProcessEventArgs.
	/// </summary>
	public enum ProcessState
	{
		Started,
		InProgress,
		Finished,
		Failed
	}
}
