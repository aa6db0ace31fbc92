using Microsoft.Maui.ApplicationModel;
using Zenralix.Interfaces.Components.Logger;
using System;
using System.Threading.Tasks;

namespace Streamline.Presentation.Services;

/// <summary>
/// Short messages shown over the app for a moment. The toolkit that drew toasts is not available
/// here, so each message is written to the log and handed, on the main thread, to whoever draws
/// toasts through <see cref="Shown"/>.
/// </summary>
public static class ToastService
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger(typeof(ToastService));

    /// <summary>
    /// Raised on the main thread with each message to show and its kind.
    /// </summary>
    public static event EventHandler<ToastEventArgs>? Shown;

    public static Task ShowErrorAsync(string message) => ShowAsync(message, MessageType.Error);

    public static Task ShowWarningAsync(string message) => ShowAsync(message, MessageType.Warning);

    public static Task ShowInfoAsync(string message) => ShowAsync(message, MessageType.Info);

    public static Task ShowSuccessAsync(string message) => ShowAsync(message, MessageType.Success);

    public static Task ShowAsync(string message, MessageType messageType)
    {
        Logger.Info($"Toast ({messageType}): {message}");
        return MainThread.InvokeOnMainThreadAsync(() => Shown?.Invoke(null, new ToastEventArgs(message, messageType)));
    }
}

/// <summary>
/// A toast's text and kind.
/// </summary>
public class ToastEventArgs(string message, MessageType messageType) : EventArgs
{
    public string Message { get; } = message;

    public MessageType MessageType { get; } = messageType;
}
