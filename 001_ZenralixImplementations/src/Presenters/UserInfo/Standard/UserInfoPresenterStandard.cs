using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.UserInfo;
using Zenralix.Interfaces.Presenters.UserInfo.Beans;
using Zenralix.Interfaces.Presenters.UserInfo.EventsArgs;

namespace Zenralix.Implementations.Presenters.UserInfo.Standard;

/// <summary>
/// The user info screen: who is signed in (from the login reply), on which server, from which
/// device and app version. Rows whose value is empty are left out.
/// </summary>
public class UserInfoPresenterStandard : IUserInfoPresenter
{
    private readonly IUserProfileController _userProfileController;
    private readonly IDeviceManager _deviceManager;
    private readonly ISettings _settings;
    private readonly IL10NProvider _l10NProvider;

    public UserInfoPresenterStandard(IUserProfileController userProfileController, IDeviceManager deviceManager,
        ISettings settings, IL10NProvider l10NProvider)
    {
        _userProfileController = userProfileController;
        _deviceManager = deviceManager;
        _settings = settings;
        _l10NProvider = l10NProvider;
    }

    public event EventHandler<UserInfoArgs> UserInfoData;

    /// <summary>
    /// Raises UserInfoData at once, on the calling thread.
    /// </summary>
    public void RequestUserInfo()
    {
        // With no profile, only the server, device and version rows remain.
        var profile = _userProfileController.UserProfile;
        var items = new List<UserInfoItem>();
        Add(items, "login", "Login", profile?.Login);
        // Only the non-blank parts are joined, so a lone surname appears without a leading space,
        // and an all-blank name drops the row.
        Add(items, "name", "Name", string.Join(" ", new[] { profile?.UserName, profile?.Surname }
            .Where(x => !string.IsNullOrWhiteSpace(x))));
        Add(items, "email", "E-mail", profile?.Email);
        Add(items, "role", "Role", profile?.UserRole?.Name);
        // A missing workgroup list joins to an empty string, so the row is dropped.
        Add(items, "workgroups", "Workgroups", string.Join(", ", profile?.WorkGroup?.Select(x => x.Name) ?? []));
        Add(items, "server", "Server", _settings.Host);
        Add(items, "device_id", "Device ID", _deviceManager.DeviceIdentifier);
        // This row is always present, since " ()" is never blank. Version "2.1" with code 45 shows
        // "2.1 (45)".
        Add(items, "version", "Version", $"{_deviceManager.Version} ({_deviceManager.VersionCode})");
        UserInfoData?.Invoke(this, new UserInfoArgs(items));
    }

    private void Add(IList<UserInfoItem> items, string key, string header, string value)
    {
        // Headers are localized only for the rows that are kept.
        if (!string.IsNullOrWhiteSpace(value))
        {
            items.Add(new UserInfoItem { Header = _l10NProvider.GetStringFor(key, header), Value = value });
        }
    }
}
