/*
 * Wraps one NLog logger behind IAppLogger, filtering by the minimum level from ILoggerSettings and
 * moving the NLog call off the caller's thread. Each public logging method locks the instance,
 * drops the call if its level is below the minimum, and enqueues a closure.
 * RunInSeparateThreadWithLock keeps at most one drain loop per instance, which runs queued calls
 * one by one in arrival order. MinLogLevel is read on every call, so a settings change applies to
 * the next message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Logger.AppLoggersNLog;

public class AppLoggerNLog : IAppLogger
{
    private readonly ILoggerSettings _loggerSettings;
    private readonly NLog.ILogger _logger;
    /// <summary>
    /// FIFO of pending log calls, guarded by locking on the queue itself.
    /// </summary>
    private readonly Queue<Action> _pending = new Queue<Action>();
    /// <summary>
    /// True while a drain loop owns the queue; read and written only under lock (_pending).
    /// </summary>
    private bool _draining;

    private AppLogLevel MinLogLevel => _loggerSettings.MinLogLevel;

    /// <summary>
    /// Read each time a drain starts, so a replacement affects only later drains.
    /// </summary>
    public ITaskScheduler TaskScheduler { private get; set; } = new DefaultTaskScheduler();

    public AppLoggerNLog
    (
        ILoggerSettings loggerSettings,
        NLog.ILogger logger
    )
    {
        _loggerSettings = loggerSettings;
        _logger = logger;
    }

    /// <summary>
    /// Synchronized locks this instance only for the level check and enqueue; the NLog write
    /// happens later on the drain task.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Debug(string message, params object[] ps)
    {
        // Example: with MinLogLevel at Info, Info > Debug holds, so the message is dropped before
        // any closure is made.
        if (MinLogLevel > AppLogLevel.Debug)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Debug(message, ps));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Debug(string message, Exception ex = null)
    {
        if (MinLogLevel > AppLogLevel.Debug)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Debug(ex, message));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Error(string message, params object[] ps)
    {
        if (MinLogLevel > AppLogLevel.Error)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Error(message, ps));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Error(string message, Exception ex = null)
    {
        if (MinLogLevel > AppLogLevel.Error)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Error(ex, message));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Fatal(string message, params object[] ps)
    {
        if (MinLogLevel > AppLogLevel.Fatal)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Fatal(message, ps));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Fatal(string message, Exception ex = null)
    {
        if (MinLogLevel > AppLogLevel.Fatal)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Fatal(ex, message));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Info(string message, Exception ex = null)
    {
        if (MinLogLevel > AppLogLevel.Info)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Info(ex, message));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Info(string message, params object[] ps)
    {
        if (MinLogLevel > AppLogLevel.Info)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Info(message, ps));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Trace(string message, params object[] ps)
    {
        if (MinLogLevel > AppLogLevel.Trace)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Trace(message, ps));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Trace(string message, Exception ex = null)
    {
        if (MinLogLevel > AppLogLevel.Trace)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Trace(ex, message));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Warn(string message, Exception ex = null)
    {
        if (MinLogLevel > AppLogLevel.Warn)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Warn(ex, message));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Warn(string message, params object[] ps)
    {
        if (MinLogLevel > AppLogLevel.Warn)
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Warn(message, ps));
    }

    public bool IsEnabled(AppLogLevel level)
    {
        // With the minimum at Warn, Error and Fatal pass and Info does not.
        return level >= MinLogLevel;
    }

    /// <summary>
    /// AppLogLevel runs from Trace to Fatal in NLog's own order, so the ordinal maps across.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Log(AppLogLevel logLevel, string message, params object[] ps)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Log(NLog.LogLevel.FromOrdinal((int)logLevel), message, ps));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Log(AppLogLevel logLevel, string message, Exception ex)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        RunInSeparateThreadWithLock(() => _logger.Log(NLog.LogLevel.FromOrdinal((int)logLevel), ex, message));
    }

    private void RunInSeparateThreadWithLock(Action actionToRun)
    {
        lock (_pending)
        {
            _pending.Enqueue(actionToRun);
            // A running drain will still reach this action, because it checks the queue under this
            // same lock before stopping.
            if (_draining)
            {
                return;
            }
            _draining = true;
        }

        TaskScheduler.Run(() =>
        {
            while (true)
            {
                Action next;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        // Cleared in the same critical section that saw the queue empty, so a
                        // concurrent enqueue either lands before this check or sees false and
                        // starts a new drain.
                        _draining = false;
                        return;
                    }
                    next = _pending.Dequeue();
                }

                // Calls run outside the queue lock, so enqueuing never waits on NLog; locking the
                // NLog logger serializes them with any other code locking that object.
                lock (_logger)
                {
                    try
                    {
                        next?.Invoke();
                    }
                    catch (Exception e)
                    {
                        // A failing call is reported on the console and the loop goes on to the
                        // next one.
                        Console.WriteLine(e.Message + " " + e.StackTrace);
                    }
                }
            }
        });
    }
}
