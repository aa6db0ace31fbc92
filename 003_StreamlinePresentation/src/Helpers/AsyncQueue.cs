using Zenralix.Interfaces.Components.Logger;

namespace Streamline.Presentation.Helpers;

/// <summary>
/// Hands queued items to one handler, one at a time and in order, off the caller's thread. A
/// failing item is logged and the next one goes on.
/// </summary>
public class AsyncQueue<T>
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<AsyncQueue<T>>();

    private readonly Func<T, Task> _handler;
    private readonly Queue<T> _items = new();
    private readonly object _lock = new();
    private Task _worker = Task.CompletedTask;
    private bool _running;

    public AsyncQueue(Func<T, Task> handler)
    {
        _handler = handler;
    }

    public void Enqueue(T item)
    {
        lock (_lock)
        {
            _items.Enqueue(item);
            if (_running) return;
            _running = true;
            _worker = Task.Run(ProcessAsync);
        }
    }

    /// <summary>
    /// Completes once every queued item has been handled and the worker has ended; an item queued
    /// later starts a new worker.
    /// </summary>
    public Task StopAsync()
    {
        lock (_lock)
        {
            return _worker;
        }
    }

    private async Task ProcessAsync()
    {
        while (true)
        {
            T item;
            lock (_lock)
            {
                if (_items.Count == 0)
                {
                    _running = false;
                    return;
                }

                item = _items.Dequeue();
            }

            try
            {
                await _handler(item);
            }
            catch (Exception ex)
            {
                Logger.Error($"Queued item failed: {ex.Message}", ex);
            }
        }
    }
}
