// Stand-ins for the phone's main (UI) thread and MAUI's Dispatcher on it: one thread runs the
// posted actions in order. MAUI MainThread and every Dispatcher (bound values, pages' Dispatch
// and timers) use it, and so does an await begun on it, which goes on there as on the phone. An
// action that throws is written to the error output; the thread goes on.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Streamline.Device;

public sealed class MainThreadStandIn
{
    private readonly BlockingCollection<Action> _actions = new();
    private readonly Thread _thread;

    public MainThreadStandIn()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "Main thread" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    /// <summary>
    /// After Stop (the app has ended) what is posted is dropped.
    /// </summary>
    public void Post(Action action)
    {
        try
        {
            _actions.Add(action);
        }
        catch (InvalidOperationException) when (_actions.IsAddingCompleted)
        {
        }
    }

    public void Stop() => _actions.CompleteAdding();

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(this));
        foreach (var action in _actions.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Main thread: " + ex);
            }
        }
    }
}

public sealed class MainThreadSynchronizationContext(MainThreadStandIn mainThread) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object state) => mainThread.Post(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (mainThread.IsCurrent)
        {
            d(state);
            return;
        }

        using var done = new ManualResetEventSlim();
        mainThread.Post(() =>
        {
            try
            {
                d(state);
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;
}

public sealed class DispatcherStandIn(MainThreadStandIn mainThread) : IDispatcher
{
    public bool IsDispatchRequired => !mainThread.IsCurrent;

    public bool Dispatch(Action action)
    {
        mainThread.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => mainThread.Post(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new DispatcherTimerStandIn(mainThread);
}

public sealed class DispatcherProviderStandIn(IDispatcher dispatcher) : IDispatcherProvider
{
    public IDispatcher GetForCurrentThread() => dispatcher;
}

public sealed class DispatcherTimerStandIn(MainThreadStandIn mainThread) : IDispatcherTimer
{
    private Timer _timer;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => _timer != null;

    public event EventHandler Tick;

    public void Start()
    {
        Stop();
        _timer = new Timer(_ => mainThread.Post(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }

    private void OnTick()
    {
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}
