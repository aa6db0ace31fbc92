using System;
using System.Threading.Tasks;

namespace Zenralix.Interfaces.Components.Logger
{
	/// <summary>
	/// Runs logger work off the calling thread; the returned task lets a caller wait for it.
	/// </summary>
	public interface ITaskScheduler
	{
		Task Run(Action action);
	}
}
