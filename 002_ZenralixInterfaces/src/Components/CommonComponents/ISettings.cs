/*
 * Holds general connection settings and raises a SettingsChanged event. It also works as a
 * key-value store: PutSettings takes an object per key, GetSettings takes a key and a default
 * value, and Save is a separate call.
 */
using System;

namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ISettings
    {
        event EventHandler SettingsChanged;
        string Host { get; set; }

        string AdditionalPath { get; set; }

        string Port { get; set; }

        string Proxy { get; set; }

        string LogoImgPath { get; }

        bool UseSecureConnection { get; set; }

        bool SavePassword { get; set; }

        bool DebugMode { get; set; }
        string PackageSize { get; }

        void Save();

        void PutSettings(string key, object curValue);

        object GetSettings(string key, object defaultValue);

        void LogAllNSUserDefaults(Action<string> logAction);
    }
}
