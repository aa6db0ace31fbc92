/*
 * Custom SSO settings: an enable flag, name, icon and auth URL strings, and switches for hiding
 * the username and password and for the forgot-password option.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ISsoSettings
    {
        bool SsoCustomEnabled { get; set; }
        string SsoCustomName { get; set; }
        string SsoCustomIcon { get; set; }
        string SsoCustomAuthUrl { get; set; }
        bool HideUserNamePassword { get; set; }
        bool ForgotPassword { get; set; }

    }
}
