using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Lifecycle;
using AndroidX.Core.App;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.DependencyInjection;
using Streamline.Presentation.UI.Interfaces;
using System;
using System.Collections.Generic;

namespace Streamline.Presentation.Services;

/// <summary>
/// Initialize must be called before foreground notifications work, and on Android 8 and above it
/// must run before any system notification is posted, because the notification channel is created
/// there.
/// </summary>
public static class LocalNotificationService
{
    private const string DefaultCrashMessage = "Something went wrong. Please try again.";
    private const string DefaultChannelId = "streamline_notifications";
    private const string DefaultChannelName = "Streamline Notifications";

    private static IDependencyInjection? _container;
    /// <summary>
    /// When no container is set, or the manager is not registered, this stays null and foreground
    /// notifications from ShowNotifications are dropped silently.
    /// </summary>
    private static ILocalNotificationsManager? LocalNotificationsManager { get; set; }

    /// <summary>
    /// Initializes the notification service with the dependency injection container
    /// </summary>
    /// <param name="container">The DI container to resolve services from</param>
    public static void Initialize(IDependencyInjection container)
    {
        _container = container;
        ResolveServices();
        CreateNotificationChannel();
    }

    /// <summary>
    /// Resolves required services from the DI container
    /// </summary>
    private static void ResolveServices()
    {
        LocalNotificationsManager = _container?.Get<ILocalNotificationsManager>();
    }

    /// <summary>
    /// Shows a crash notification with localized message
    /// </summary>
    /// <param name="messageKey">Localization key for the message</param>
    /// <param name="defaultMessage">Default message if localization is not available</param>
    /// <param name="soundName">Optional sound name override</param>
    public static void ShowCrashNotification(
        string messageKey = "crash_message",
        string? defaultMessage = null,
        string soundName = "default")
    {
        // Try to get localized message
        var message = _container?.Get<IL10NProvider>()?.GetStringFor(messageKey,
            defaultMessage ?? DefaultCrashMessage) ?? defaultMessage ?? DefaultCrashMessage;

        // Show the actual notification with localized message
        ShowNotificationPlatform(message, soundName);
    }

    /// <summary>
    /// Shows multiple notifications with first notification making sound, others silent.
    /// When app is in background: Delegates to ShowNotificationItem which handles all notifications with sound
    /// When foreground: Uses LocalNotificationsManager for in-app notifications
    /// </summary>
    /// <param name="notifications">The notifications to show</param>
    public static void ShowNotifications(IEnumerable<CustomLocalNotificationItem> notifications)
    {
        // Only the first item gets the sound callback, so a batch plays at most one sound.
        bool firstNotification = true;

        foreach (var notification in notifications)
        {
            // When app is in background, use ShowNotificationItem which handles all notifications with sound
            if (IsAppInBackground())
            {
                // The foreground check runs again for each item, so one batch can be split between
                // system notifications and in-app toasts if the app state changes midway.
                ShowNotificationItem(notification, "default", firstNotification ? PlayLocalNotificationSound : null);
            }
            else
            {
                // Pass play sound action to LocalNotificationsManager (which handles foreground)
                LocalNotificationsManager?.ShowLocalNotification(notification, firstNotification ? PlayLocalNotificationSound : null);
            }
            // This is cleared even when the manager is null, so the sound is never passed on to a
            // later item.
            firstNotification = false;
        }
    }

    /// <summary>
    /// Plays the notification sound
    /// </summary>
    private static void PlayLocalNotificationSound()
    {
        // Fire and forget: a failure in playback is never observed here.
        _ = SoundService.PlayNotificationSoundAsync();
    }

    /// <summary>
    /// Shows a notification with localized message
    /// </summary>
    /// <param name="title">Notification title</param>
    /// <param name="message">Notification message</param>
    /// <param name="soundName">Sound name (optional)</param>
    public static void ShowNotification(string title, string message, string soundName = "default")
    {
        ShowNotificationPlatform(message, soundName, title);
    }

    /// <summary>
    /// Shows a notification item with title, text, and configurable sound
    /// </summary>
    /// <param name="item">The notification item containing title and text</param>
    /// <param name="soundName">Sound name (default: "default")</param>
    /// <param name="playSoundAction">Optional action to play sound when the app is in background</param>
    public static void ShowNotificationItem(CustomLocalNotificationItem item, string soundName = "default", System.Action? playSoundAction = null)
    {
        // item.NotificationId and MessageId are passed along, but the display path below does not
        // use them.
        if (item == null)
            return;

        var title = item.Title ?? string.Empty;
        var message = item.Text ?? string.Empty;

        ShowNotificationItemPlatform(title, message, item.NotificationId, item.MessageId, soundName, playSoundAction);
    }

    /// <summary>
    /// Checks if the app is currently in the background
    /// </summary>
    /// <returns>True if app is in background, false if in foreground</returns>
    public static bool IsAppInBackground()
    {
        try
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            // Reporting "background" whenever the state is unknown means the code falls back to
            // system notifications, which work without a UI.
            if (activity == null)
                return true; // No activity means app is closed/background

            if (activity is not ILifecycleOwner lifecycleOwner)
                return true; // Not a lifecycle owner means background

            // Check lifecycle state
            var isResumed = lifecycleOwner.Lifecycle?.CurrentState?.IsAtLeast(Lifecycle.State.Resumed) ?? false;
            // Started or paused activities count as background, so a partly visible app gets a
            // system notification.
            return !isResumed;
        }
        catch
        {
            // The same background default applies if the lifecycle query throws.
            return true; // Default to background if we can't determine
        }
    }

    /// <summary>
    /// Creates notification channel for Android 8+ (Oreo and above)
    /// </summary>
    private static void CreateNotificationChannel()
    {
        // Notification channels are only available on Android 8+ (API level 26+)
        if ((int)Build.VERSION.SdkInt < 26)
            return;

        // The channel id must match DefaultChannelId used by the builder; otherwise notifications
        // posted on Android 8 and above are not shown.
        var notificationManager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
        if (notificationManager == null)
            return;

        // High importance lets notifications appear as heads-up. Because no channel sound is set,
        // the channel uses the system default sound, whatever soundName says.
        var channel = new NotificationChannel(DefaultChannelId, DefaultChannelName, NotificationImportance.High)
        {
            Description = "Streamline app notifications"
        };

        channel.EnableLights(true);
        channel.EnableVibration(true);

        // Creating a channel that already exists leaves its user-changed settings in place, so
        // calling Initialize again is harmless.
        notificationManager.CreateNotificationChannel(channel);
    }

    /// <summary>
    /// Platform-specific notification display
    /// </summary>
    /// <param name="message">Message to display</param>
    /// <param name="soundName">Sound name</param>
    /// <param name="title">Notification title (optional)</param>
    private static void ShowNotificationPlatform(string message, string soundName, string? title = null)
    {
        // With no title, "Streamline" is used, so the toast always shows a title line.
        ShowNotificationItemPlatform(title ?? "Streamline", message, null, null, soundName, null);
    }

    /// <summary>
    /// Platform-specific notification item display
    /// </summary>
    /// <param name="title">Notification title</param>
    /// <param name="message">Notification message text</param>
    /// <param name="soundName">Sound name</param>
    /// <param name="playSoundAction">Optional action to play sound when the app is in background</param>
    private static void ShowNotificationItemPlatform(string title, string message, string? notificationId, string? messageId, string soundName, System.Action? playSoundAction)
    {
        try
        {
            var context = Android.App.Application.Context;

            // The background check runs here and not at enqueue time; playSoundAction is ignored
            // in the foreground.
            if (context == null)
                return;

            // Check if app is in background using the comprehensive IsAppInBackground method
            bool isBackground = IsAppInBackground();

            if (isBackground)
            {
                // App is closed or in background - show system notification
                ShowLocalNotificationAndroid(context, title, message, soundName);

                // Play sound immediately
                playSoundAction?.Invoke();
            }
            else
            {
                // App is in foreground - use in-app toast instead of system notification
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    // An empty title gives a toast containing only the message.
                    var alertMessage = string.IsNullOrEmpty(title)
                        ? message
                        : $"{title}\n{message}";
                    _ = ToastService.ShowInfoAsync(alertMessage);
                });
            }
        }
        catch (Exception)
        {
            // Notification failures are ignored
        }
    }

    /// <summary>
    /// Shows local notification on Android when app is in background.
    /// </summary>
    /// <param name="context">Android context</param>
    /// <param name="title">Notification title</param>
    /// <param name="message">Notification message</param>
    /// <param name="soundName">Sound name</param>
    private static void ShowLocalNotificationAndroid(
        Context context,
        string title,
        string message,
        string soundName)
    {
        try
        {
            var notificationManager = NotificationManagerCompat.From(context);

            // Resolve sound resource
            var soundResource = context.Resources?.GetIdentifier(soundName.ToLowerInvariant().Replace("-", "_"), "raw", context.PackageName) ?? 0;
            // Raw resource names must be lower case with underscores: "my-sound" becomes
            // "my_sound". An unknown name returns 0 and falls back to the default sound.
            var soundUri = soundResource > 0
                ? Android.Net.Uri.Parse($"android.resource://{context.PackageName}/{soundResource}")
                : Android.Provider.Settings.System.DefaultNotificationUri;

            // Build notification
            var builder = new NotificationCompat.Builder(context, DefaultChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(global::Android.Resource.Drawable.IcDialogInfo)
                .SetAutoCancel(true)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetDefaults(NotificationCompat.DefaultVibrate);

            // Set sound (deprecated on API 26+, use channel sound instead)
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // On API 26 and above the channel controls sound, so soundName only has an effect
                // on older devices.
                builder.SetSound(soundUri);
            }

            var notification = builder.Build();

            // Use unique notification ID based on timestamp
            var notificationNotificationId = (int)(DateTime.UtcNow.Ticks % int.MaxValue);
            notificationManager.Notify(notificationNotificationId, notification);
        }
        catch (Exception)
        {
            // Notification failures are ignored
        }
    }
}
