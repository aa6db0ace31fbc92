using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers.Beans.Attributes;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.Actions.Writers;
using Zenralix.Interfaces.Components.Custom.Appearances.Writers;
using Zenralix.Interfaces.Components.Custom.Fields.Writers;
using Zenralix.Interfaces.Components.Custom.Filters.Writers;
using Zenralix.Interfaces.Components.Custom.Forms.Writers;
using Zenralix.Interfaces.Components.Custom.Layouts.Writers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Writers;
using Zenralix.Interfaces.Components.Custom.Permissions.Writers;
using Zenralix.Interfaces.Components.Custom.UIRules.Writers;
using Zenralix.Interfaces.Components.Custom.Views.Writers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.Workers.MetadataArchiveWorkers;

namespace Zenralix.Implementations.Components.Workers.MetadataArchive.Standard;

/// <summary>
/// Used when the tens digit of co_sync asks for archives: downloads the metadata archive whose link
/// the object controller returns and stores it, so the request-based sync afterwards finds every
/// hash unchanged. The archive is a sequence of JSON objects, one per object:
/// {"object": {CustomObject}, "fields": [...], "ui_rules": [...], "actions": [...], "forms": [...],
/// "permissions": [...], "layouts": [...], "views": [...], "appearances": [...], "filters": [...],
/// "records": [{alias: value, "id": .., "__inserted": ..}]}.
/// </summary>
public class MetadataArchiveWorkerStandard : IMetadataArchiveWorker
{
    /// <summary>
    /// Passed to the download after the attempt count. The name gives it in milliseconds.
    /// </summary>
    private const int FiveSeconds = 5000;
    /// <summary>
    /// Number of attempts handed to the download.
    /// </summary>
    private const int MaxDownloadArchiveAttempts = 20;
    private const string KeyObject = "object";
    private const string KeyFields = "fields";
    private const string KeyRecords = "records";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MetadataArchiveWorkerStandard>();

    private readonly IFileTransmissionManager _fileTransmissionManager;
    private readonly IStorageManager _storageManager;
    private readonly ISettings _settings;
    private readonly ISyncCoSettings _syncCoSettings;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly ICustomObjectController _objectController;
    private readonly ICustomObjectWriter _objectWriter;
    private readonly ICustomFieldWriter _fieldWriter;
    private readonly ICoRecordsWriter _recordsWriter;
    /// <summary>
    /// Resource key in the archive and the writer that stores it, in the order the sync uses.
    /// </summary>
    private readonly IList<(string Key, Action<int, string> Write)> _resourceWriters;

    private string _archiveFileName = string.Empty;

    public MetadataArchiveWorkerStandard(IFileTransmissionManager fileTransmissionManager,
        IStorageManager storageManager, ISettings settings, ISyncCoSettings syncCoSettings,
        IRemoteSettingsController remoteSettingsController, ICustomObjectController objectController,
        ICustomObjectWriter objectWriter, ICustomFieldWriter fieldWriter, ICustomUIRuleWriter uiRuleWriter,
        ICustomActionWriter actionWriter, ICustomFormWriter formWriter, ICustomPermissionWriter permissionWriter,
        ICustomLayoutWriter layoutWriter, ICustomViewWriter viewWriter, ICustomAppearanceWriter appearanceWriter,
        ICustomFilterWriter filterWriter, ICoRecordsWriter recordsWriter)
    {
        _fileTransmissionManager = fileTransmissionManager;
        _storageManager = storageManager;
        _settings = settings;
        _syncCoSettings = syncCoSettings;
        _remoteSettingsController = remoteSettingsController;
        _objectController = objectController;
        _objectWriter = objectWriter;
        _fieldWriter = fieldWriter;
        _recordsWriter = recordsWriter;
        // Each object's resources are written in this list's order.
        _resourceWriters = new List<(string, Action<int, string>)>
        {
            ("ui_rules", uiRuleWriter.SetCustomResources),
            ("actions", actionWriter.SetCustomResources),
            ("forms", formWriter.SetCustomResources),
            ("permissions", permissionWriter.SetCustomResources),
            ("layouts", layoutWriter.SetCustomResources),
            ("views", viewWriter.SetCustomResources),
            ("appearances", appearanceWriter.SetCustomResources),
            ("filters", filterWriter.SetCustomResources),
        };
    }

    public event EventHandler<IntEventArgs> DownloadProgressChangedEvent;
    public event EventHandler<StateEventArgs> StateChangedEvent;

    public void StartDownload()
    {
        // A finished download is never repeated. The flag is set only after the archive has been
        // read.
        if (!CanDownloadByArchive() || _syncCoSettings.IsMetaArchiveWasDownloaded)
        {
            RaiseStateChangedEvent(ArchiveWorkerState.Failed);
            return;
        }

        RaiseStateChangedEvent(ArchiveWorkerState.Start);
        var task = _objectController.GetMetaArchiveLink();
        // Waits at most one minute. On a timeout, Result is never read, so the call does not block
        // further.
        if (!task.Wait(TimeSpan.FromMinutes(1)) || string.IsNullOrEmpty(task.Result))
        {
            Logger.Error("No link on the meta archive");
            RaiseStateChangedEvent(ArchiveWorkerState.Failed);
            return;
        }

        // The link is a server path. Host and additional path are put in front of it.
        var fullPath = CombineWithBaseServerPath(task.Result);
        Logger.Info("Download meta archive: " + fullPath);
        // The file is looked up in storage under the last segment of the URL.
        _archiveFileName = Path.GetFileName(fullPath);
        _fileTransmissionManager.DownloadFileAsync(fullPath, OnDownloadArchiveComplete,
            percents => DownloadProgressChangedEvent?.Invoke(this, new IntEventArgs(percents)),
            MaxDownloadArchiveAttempts, FiveSeconds);
    }

    /// <summary>
    /// Tens digit of co_sync: Archives always, Conditional when the local setting asks for it.
    /// </summary>
    private bool CanDownloadByArchive()
    {
        var coSync = _remoteSettingsController.GetRemoteSettings().CoSync;
        if (!int.TryParse(coSync, out var value))
        {
            return false;
        }

        // The tens digit: co_sync "25" gives mode 2, and "5" gives mode 0. Text that is not a
        // number never allows the archive.
        return (CoSyncMode)(value / 10) switch
        {
            CoSyncMode.Archives => true,
            CoSyncMode.Conditional => _syncCoSettings.SyncCoMetaArchive,
            _ => false
        };
    }

    private string CombineWithBaseServerPath(string path)
    {
        // With the secure setting "http:" becomes "https:", and without it "https" becomes "http".
        var host = _settings.UseSecureConnection ? _settings.Host.Replace("http:", "https:") : _settings.Host.Replace("https", "http");
        // Only the path part has repeated slashes collapsed, so the "//" after the scheme stays.
        // For example, "/api/" + "/files/a.zip" gives "/api/files/a.zip".
        return host + new Regex("/+").Replace(_settings.AdditionalPath + path, "/");
    }

    private void OnDownloadArchiveComplete(bool result)
    {
        Logger.Debug($"Completed downloading of meta archive with result {result}");
        // A reported success still fails when no file of that name is in storage.
        if (!result || !_storageManager.IsFileExist(_archiveFileName))
        {
            RaiseStateChangedEvent(ArchiveWorkerState.Failed);
            return;
        }

        RaiseStateChangedEvent(ArchiveWorkerState.Preparing);
        using (var streamReader = new StreamReader(_storageManager.GetAbsolutePath(_archiveFileName)))
        using (var jsonReader = new JsonTextReader(streamReader) { SupportMultipleContent = true })
        {
            while (jsonReader.Read())
            {
                // JObject.Load leaves the reader at the end of the object it read, so nested
                // objects are never taken as objects of their own.
                if (jsonReader.TokenType != JsonToken.StartObject)
                {
                    continue;
                }

                try
                {
                    WriteObject(JObject.Load(jsonReader));
                }
                catch (Exception e)
                {
                    Logger.Error("Wrong parsing: " + e.Message + " " + e.StackTrace, e);
                }
            }
        }

        // Deleted and marked as downloaded even when some objects failed to parse, so those
        // objects are not fetched from the archive again.
        _storageManager.DeleteFile(_archiveFileName);
        _syncCoSettings.IsMetaArchiveWasDownloaded = true;
        RaiseStateChangedEvent(ArchiveWorkerState.Success);
    }

    /// <summary>
    /// The object goes first: the resource models save the hashes of the stored object.
    /// </summary>
    private void WriteObject(JObject holder)
    {
        // A holder without an object writes nothing at all.
        var customObject = holder[KeyObject]?.ToObject<CustomObjectStandard>();
        if (customObject == null)
        {
            return;
        }

        _objectWriter.SetCustomObject(customObject);
        // The fields go as null when the key is missing, unlike the other resources.
        _fieldWriter.SetCustomFields(customObject.Id, holder[KeyFields]?.ToString(Formatting.None));
        foreach (var (key, write) in _resourceWriters)
        {
            // A missing key writes an empty list for that resource.
            write(customObject.Id, holder[key]?.ToString(Formatting.None) ?? "[]");
        }

        // Missing records save an empty list.
        _recordsWriter.Save(customObject.Id, holder[KeyRecords]?.ToObject<List<CustomObjectRecord>>() ?? []);
    }

    private void RaiseStateChangedEvent(ArchiveWorkerState state)
    {
        StateChangedEvent?.Invoke(this, new StateEventArgs(state));
    }
}
