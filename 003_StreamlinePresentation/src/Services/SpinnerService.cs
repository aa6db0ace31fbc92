using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Streamline.Presentation.UI.Views;
using Application = Microsoft.Maui.Controls.Application;

namespace Streamline.Presentation.Services;

/// <summary>
/// Singleton spinner service optimized for fast hide/show operations
/// </summary>
public class SpinnerService
{
    private static SpinnerService _instance;
    private SpinnerPopup _currentPopup;
    private bool _isVisible = false;
    private System.Timers.Timer _timer;
    private int _timerCount = 0;
    private int _showRequestId = 0;

    public static SpinnerService Instance => _instance ??= new();

    private SpinnerService() { }

    /// <summary>
    /// Shows spinner immediately without delay
    /// </summary>
    public void ShowSpinner(string message, bool useTimerForLongProcesses = false)
    {
        // Always execute on main thread (fire and forget)
        MainThread.BeginInvokeOnMainThread(() => ShowCore(message, useTimerForLongProcesses));
    }

    /// <summary>
    /// Shows spinner with 500ms delay to prevent flickering for fast operations
    /// </summary>
    public void ShowSpinnerWithDelay(string message, bool useTimerForLongProcesses = false)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Each delayed show takes a new id, and every hide bumps the counter, so a show still
            // waiting here is dropped if a hide or a newer delayed show happened during the delay.
            int requestId = ++_showRequestId;

            // Wait 500ms to see if operation completes quickly
            await Task.Delay(500);
            
            // Only show spinner if it's still needed (not hidden during delay)
            if (!_isVisible && requestId == _showRequestId)
            {
                ShowCore(message, useTimerForLongProcesses);
            }
        });
    }

    /// <summary>
    /// Hides spinner immediately (fire-and-forget for performance)
    /// </summary>
    public void HideSpinner()
    {
        MainThread.BeginInvokeOnMainThread(HideCore);
    }

    /// <summary>
    /// Hides spinner and waits for close (when you need to wait for it)
    /// </summary>
    public Task HideSpinnerAsync()
    {
        return MainThread.InvokeOnMainThreadAsync(HideCoreAsync);
    }

    /// <summary>
    /// Changes spinner message if it is currently visible
    /// </summary>
    public void ChangeMessage(string message)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _currentPopup?.ChangeMessage(message);
        });
    }

    private void ShowCore(string message, bool useTimerForLongProcesses)
    {
        // A second show while visible only replaces the message and does not start a timer.
        if (_isVisible)
        {
            ChangeMessage(message);
            return;
        }

        var page = Application.Current?.Windows?.FirstOrDefault()?.Page;
        if (page == null) return;

        if (useTimerForLongProcesses) StartTimer();
        _currentPopup = new SpinnerPopup(message);
        _isVisible = true;

        page.ShowPopup(_currentPopup); // Fire-and-forget
    }

    private void HideCore()
    {
        // Bumping the id cancels any delayed show still waiting, even when nothing is visible yet.
        _showRequestId++;
        StopTimer();
        if (!_isVisible || _currentPopup == null) return;

        // State is cleared without waiting for the close, so a following show can open a new popup
        // at once.
        _currentPopup.Close(); // Fire-and-forget
        _currentPopup = null;
        _isVisible = false;
    }

    private async Task HideCoreAsync()
    {
        _showRequestId++;
        StopTimer();
        if (!_isVisible || _currentPopup == null) return;

        await _currentPopup.CloseAsync();
        _currentPopup = null;
        _isVisible = false;

        // Yield to allow UI to process pending events (if any)
        await Task.Yield();
    }

    private void StartTimer()
    {
        _timerCount = 0;
        _timer = new System.Timers.Timer(1000) { AutoReset = true };
        _timer.Elapsed += OnTimerElapsed;
        _timer.Start();
    }

    private void StopTimer()
    {
        if (_timer != null)
        {
            _timer.Stop();
            _timer.Elapsed -= OnTimerElapsed;
            _timer.Dispose();
            _timer = null;
        }
    }

    private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Ticks every second off the main thread. The countdown message appears from tick 10 to
        // tick 100, and tick 101 closes the spinner.
        _timerCount++;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_isVisible && _timerCount <= 100)
            {
                if (_timerCount >= 10)
                {
                    // For example, tick 25 leaves 75 seconds, shown as "01:15". Tick 100 shows
                    // "00:00".
                    TimeSpan time = TimeSpan.FromSeconds(100 - _timerCount);
                    string timeString = $"{time.Minutes:D2}:{time.Seconds:D2}";
                    ChangeMessage("Please wait, poor connection with server...\n " + timeString);
                }
            }
            else
            {
                // Reached once the spinner is no longer visible or past 100 ticks. Hiding also
                // stops this timer.
                HideSpinner();
            }
        });
    }
}
