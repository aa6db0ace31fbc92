namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

/// <summary>
/// Waits for async work from synchronous code called by scripts. The work runs on the thread
/// pool, so a caller on the UI thread does not deadlock on its own synchronization context.
/// </summary>
public static class AsyncHelpers {
    public static T RunSync<T>(Func<Task<T>> func) {
        return Task.Run(func).GetAwaiter().GetResult();
    }
}
