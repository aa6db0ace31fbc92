/*
 * Declares the settings presenter: it exposes current connection and location settings, builds
 * visible and hidden setting groups, and applies the user's results.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.Settings.Beans;

namespace Zenralix.Interfaces.Presenters.Settings
{
    public interface ISettingsPresenter
    {
        int AcceptedAccuracy { get; }
        string Host { get; }
        string Port { get; }
        bool GpsForceOn { get; }
        bool GlsForceOn  { get; }
        
        /// <summary>
        /// bundleVersion defaults to null, so callers may omit it.
        /// </summary>
        IList<SettingsGroup> ConstructSettingsItems(string bundleVersion = null);
        IList<SettingsGroup> ConstructHiddenSettingsItems();
        bool IsUserLogged();
        void UpdateSettings(IList<SettingsItemResult> results);
    }
}
