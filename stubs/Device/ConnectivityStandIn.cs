// Stand-in for MAUI Connectivity: the phone is on Wi-Fi with internet access until a test sets
// another state, which raises ConnectivityChanged as the platform does.
using Microsoft.Maui.Networking;

namespace Streamline.Device;

public sealed class ConnectivityStandIn : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles { get; private set; } = [ConnectionProfile.WiFi];

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Set(NetworkAccess access, params ConnectionProfile[] profiles)
    {
        NetworkAccess = access;
        ConnectionProfiles = profiles;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access, profiles));
    }
}
