using Zenralix.Interfaces.Components.Logger;
using System.Threading.Tasks;

namespace Streamline.Presentation.Services;

/// <summary>
/// Plays the app's sounds. MAUI has no sound player of its own and this machine has no speaker,
/// so a sound is only written to the log.
/// </summary>
public static class SoundService
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger(typeof(SoundService));

    public static Task PlayNotificationSoundAsync()
    {
        Logger.Info("Notification sound");
        return Task.CompletedTask;
    }
}
