/*
 * Runs each action as a new task via Task.Factory.StartNew and returns that task.
 */
using System;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Logger.AppLoggersNLog;

public class DefaultTaskScheduler : ITaskScheduler
{
    public Task Run(Action action) => Task.Factory.StartNew(action);
}
