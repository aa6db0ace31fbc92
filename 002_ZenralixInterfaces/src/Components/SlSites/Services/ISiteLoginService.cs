/*
 * Logs in to a chosen SlSite, reports the login time and state, and handles user cancellation,
 * clearing, restoring and background position sending.
 */
namespace Zenralix.Interfaces.Components.SlSites.Services;

public interface ISiteLoginService
{
    void UserCancelledByDialog();
    void LoginToSite(Models.SlSite site);
    long GetTimeOfLogin();
    bool IsLoggedToSite();
    void Clear();
    void BackgroundSendPositions();
    void RestoreState();
}
