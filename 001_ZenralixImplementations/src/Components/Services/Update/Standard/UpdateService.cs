using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Update;
using Zenralix.Interfaces.Components.VersionProviders;
using Zenralix.Interfaces.Components.VersionProviders.Beans;

namespace Zenralix.Implementations.Components.Services.Update.Standard;

/// <summary>
/// Asks the server for the latest release of this platform (mobile_clients/latest) and compares
/// its version code with the installed one. When a newer release exists the user is asked to
/// install it: yes opens its link, no skips the question for a day. A forced check (the user's
/// button) always asks; the scheduled one stays quiet within a day of a skip.
/// </summary>
public class UpdateService : IUpdateService
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<UpdateService>();

    private readonly IVersionProvider _versionProvider;
    private readonly IDeviceManager _deviceManager;
    private readonly IUpdateServiceSettings _updateServiceSettings;
    private readonly IL10NProvider _l10NProvider;
    private bool _isNewReleaseAvailable;

    public UpdateService(IVersionProvider versionProvider, IDeviceManager deviceManager,
        IUpdateServiceSettings updateServiceSettings, IL10NProvider l10NProvider)
    {
        _versionProvider = versionProvider;
        _deviceManager = deviceManager;
        _updateServiceSettings = updateServiceSettings;
        _l10NProvider = l10NProvider;
    }

    public event EventHandler? NewReleaseAvailableStateChangedEvent;

    public bool IsNewReleaseAvailable
    {
        get => _isNewReleaseAvailable;
        private set
        {
            if (_isNewReleaseAvailable == value)
            {
                return;
            }

            _isNewReleaseAvailable = value;
            NewReleaseAvailableStateChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public Action<string>? ShowSpinner { get; set; }

    public Action? HideSpinner { get; set; }

    public Action<string, Action<bool>>? ConfirmInstallUpdate { get; set; }

    public Action<string>? RunUrl { get; set; }

    /// <summary>
    /// Runs on the calling thread; IsNewReleaseAvailable holds the answer when it returns. A failed
    /// request leaves it as it was.
    /// </summary>
    public void CheckUpdates(bool forcibly = false)
    {
        if (!forcibly && DateTime.UtcNow.Ticks - _updateServiceSettings.LastSkipTime < TimeSpan.TicksPerDay)
        {
            return;
        }

        if (forcibly)
        {
            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("checking_updates", "Checking for updates"));
        }

        VersionInfo latest;
        try
        {
            var result = _versionProvider.GetLatest(_deviceManager.DeviceIdentifier,
                _deviceManager.Platform.GetValueFromDescription<OperationSystem>());
            if (!result.Status.IsOk() || result.Result == null)
            {
                Logger.Warn($"Checking for updates failed: {result.ErrorMessage}");
                return;
            }

            latest = result.Result;
        }
        catch (Exception e)
        {
            Logger.Error($"Checking for updates failed: {e.Message}", e);
            return;
        }
        finally
        {
            if (forcibly)
            {
                HideSpinner?.Invoke();
            }
        }

        IsNewReleaseAvailable = latest.VersionCode > _deviceManager.VersionCode;
        if (!IsNewReleaseAvailable)
        {
            return;
        }

        var message = string.IsNullOrEmpty(latest.UpdateMessage)
            ? string.Format(_l10NProvider.GetStringFor("new_release_available", "Version {0} is available. Install it?"), latest.VersionName)
            : latest.UpdateMessage;
        ConfirmInstallUpdate?.Invoke(message, install =>
        {
            if (install)
            {
                RunUrl?.Invoke(latest.Link);
            }
            else
            {
                _updateServiceSettings.LastSkipTime = DateTime.UtcNow.Ticks;
            }
        });
    }
}
