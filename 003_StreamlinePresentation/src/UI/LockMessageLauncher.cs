using CommunityToolkit.Maui.Views;

namespace Streamline.Presentation.UI;

public class LockMessageLauncher
{
    private Popup? _currentPopup;
    /// <summary>
    /// Only changed on the main thread. Show reads it before dispatching, and two quick calls can
    /// both pass that check; the queued action checks again, so only one popup is created.
    /// </summary>
    private bool _isPresent = false;

    public void Show(string message)
    {
        // A second Show while a popup is up is dropped; the original message stays on screen.
        if (_isPresent) return;
        
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_isPresent) return;
            _currentPopup = new UI.Views.LockMessagePopup(message);
            _isPresent = true;
        
            // Trigger vibration alert
            try
            {
                Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(100));
            }
            catch
            {
                // Vibration may not be available on all devices
            }

            // If there is no MainPage, the popup is not shown but _isPresent stays true, so later
            // Show calls are ignored until Hide runs.
            if (Application.Current?.MainPage is not null)
                Application.Current.MainPage.ShowPopup(_currentPopup);
        });
    }
    
    public void Show(string message, string actionTitle, Action action)
    {
        if (_isPresent) return;
        
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_isPresent) return;
            _currentPopup = new UI.Views.LockMessagePopup(message, actionTitle, action);
            _isPresent = true;
        
            // Trigger vibration alert
            try
            {
                Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(100));
            }
            catch
            {
                // Vibration may not be available on all devices
            }

            if (Application.Current?.MainPage is not null)
                Application.Current.MainPage.ShowPopup(_currentPopup);
        });
    }
        
    public void Hide()
    {
        // Hide before the queued Show has run sees _isPresent as false and returns, so the popup
        // can still appear afterward.
        if (!_isPresent || _currentPopup == null) return;
            
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The popup is captured when the lambda runs, and both checks ran earlier; a Show that
            // starts after this clears the state can open a new popup.
            _currentPopup?.Close();
            _currentPopup = null;
            _isPresent = false;
        });
    }
}
