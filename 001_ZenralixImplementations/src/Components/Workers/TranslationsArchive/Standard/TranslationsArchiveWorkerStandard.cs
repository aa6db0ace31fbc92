/*
 * Downloads a server-provided archive of custom-object translations, parses it and stores each
 * object's translations, reporting progress and state through two events. StartDownload checks the
 * remote co_sync setting and the already-downloaded flag, waits for the archive link, then hands
 * the download to the file transmission manager. Its completion callback reads the stored file as
 * a stream of JSON objects and writes each object's translations with their hash. After parsing,
 * it sets the major model and deletes or compresses the file. The file name is remembered between
 * the start and the callback, so the download must be started before the callback can find the
 * file.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Writers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.Network.Utils;
using Zenralix.Interfaces.Components.Workers.TranslationsArchive;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Zenralix.Implementations.Components.Workers.TranslationsArchive.Standard
{
    /// <summary>
    /// StateChangedEvent reports Failed, Preparing with an estimated percentage, or Success.
    /// DownloadProgressChangedEvent only forwards the transfer percentage.
    /// </summary>
    public class TranslationsArchiveWorkerStandard : ITranslationsArchiveWorker
    {
        private const int FiveSeconds = 5000;
        private const int MaxDownloadArchiveAttempts = 20;
        private readonly IFileTransmissionManager _fileTransmissionManager;
        private readonly IStorageManager _storageManager;
        private readonly ISettings _settings;
        private readonly ISyncCoSettings _syncCoSettings;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly ICustomTranslationController _translationController;
        private readonly ICustomTranslationWriter _translationWriter;
        private readonly ICustomObjectController _objectController;

        /// <summary>
        /// This holds the last path segment of the download URL, set in StartDownload. The
        /// completion callback looks up the stored file under this name, so the stored file is
        /// expected to share the URL's file name.
        /// </summary>
        private string _archiveFileName = string.Empty;

        private static readonly IAppLogger _logger = LoggerFactoryWrapper.GetLogger<TranslationsArchiveWorkerStandard>();
        private const string LogsDirectoryName = "MetroLogs";
        private const string LogsZipFileName = "logs.zip";

        public TranslationsArchiveWorkerStandard(IFileTransmissionManager fileTransmissionManager,
            IStorageManager storageManager, ISettings settings, ISyncCoSettings syncCoSettings,
            IRemoteSettingsController remoteSettingsController, ICustomTranslationController translationController,
            ICustomTranslationWriter translationWriter, ICustomObjectController objectController)
        {
            _fileTransmissionManager = fileTransmissionManager;
            _storageManager = storageManager;
            _settings = settings;
            _syncCoSettings = syncCoSettings;
            _remoteSettingsController = remoteSettingsController;
            _translationController = translationController;
            _translationWriter = translationWriter;
            _objectController = objectController;
        }

        public event EventHandler<IntEventArgs> DownloadProgressChangedEvent;
        public event EventHandler<StateEventArgs> StateChangedEvent;

        /// <summary>
        /// Every early exit raises Failed, so a listener always receives a final state even when no
        /// download is started.
        /// </summary>
        public async void StartDownload()
        {
            // Nothing is downloaded when the remote setting does not allow archive sync, or when
            // the archive is already marked as downloaded.
            if (!CanDownloadByArchive() || _syncCoSettings.IsMetaArchiveWasDownloaded)
            {
                RaiseStateChangedEvent(ArchiveWorkerState.Failed);
                return;
            }

            var task = _translationController.GetArchiveLink();
            // This blocks the calling thread for up to one minute while the link is fetched. If
            // the link has not arrived in time, the method raises Failed and returns.
            if (!task.Wait(TimeSpan.FromMinutes(1)))
            {
                _logger.Error("Task timeout");
                RaiseStateChangedEvent(ArchiveWorkerState.Failed);
                return;
            }

            var archivePath = task.Result;
            if (string.IsNullOrEmpty(archivePath))
            {
                _logger.Error("Link on file is absent");
                RaiseStateChangedEvent(ArchiveWorkerState.Failed);
                return;
            }

            // The relative link becomes an absolute URL on the configured host before its file
            // name is taken.
            var fullPath = CombineWithBaseServerPath(archivePath);
            _logger.Info("Download translations archive: " + fullPath);
            _archiveFileName = Path.GetFileName(fullPath);

            // The callbacks run when the transfer manager reports progress or completion. It is
            // passed MaxDownloadArchiveAttempts (20) and the FiveSeconds value (5000).
            _fileTransmissionManager.DownloadFileAsync(fullPath, OnDownloadArchiveComplete, OnDownloadProgressChanged,
                MaxDownloadArchiveAttempts, FiveSeconds);
        }

        /// <summary>
        /// The result depends only on the tens digit of the numeric co_sync value. For example,
        /// "25" becomes 2 after integer division by 10. Force returns true. Optional defers to the
        /// local SyncCoMetaArchive flag. Any other value, or an empty value, returns false.
        /// </summary>
        private bool CanDownloadByArchive()
        {
            IRemoteSettingsReadOnly settings = _remoteSettingsController.GetRemoteSettings();
            if (!string.IsNullOrEmpty(settings.CoSync))
            {
                try
                {
                    // A non-numeric or out-of-range string makes Convert throw. The catch logs it
                    // and the method falls through to false.
                    var syncValue = Convert.ToInt32(settings.CoSync) / 10;

                    switch (syncValue)
                    {
                        case (int)SettingsStatusEnum.Force:
                            return true;
                        case (int)SettingsStatusEnum.Optional:
                            {
                                return _syncCoSettings.SyncCoMetaArchive;
                            }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error($"Wrong co_sync setting '{settings.CoSync}' " +
                                  $"throw {e.Message} {e.StackTrace}", e);
                }

            }

            return false;
        }

        /// <summary>
        /// The scheme is changed to match UseSecureConnection: "http:" becomes "https:" when
        /// secure, and "https" becomes "http" otherwise. Runs of slashes are collapsed only in
        /// AdditionalPath plus path, not in the host. For example, "/api/" plus "/files/a.json"
        /// gives "/api/files/a.json".
        /// </summary>
        private string CombineWithBaseServerPath(string path)
        {
            var host = _settings.UseSecureConnection ? _settings.Host.Replace("http:", "https:") : _settings.Host.Replace("https", "http");
            var regex = new Regex("/+");

            return host + regex.Replace(_settings.AdditionalPath + path, "/");
        }

        private void OnDownloadProgressChanged(int percents)
        {
            RaiseDownloadProgressChangedEvent(percents);
        }

        /// <summary>
        /// This runs only after a download attempt ends. Success is raised only when the transfer
        /// reports true and the file is present in storage. Otherwise the state is Failed.
        /// </summary>
        private void OnDownloadArchiveComplete(bool result)
        {
            _logger.Debug($"Completed Downloading of translations archive with result {result}");

            if (result && _storageManager.IsFileExist(_archiveFileName))
            {
                RaiseStateChangedEvent(ArchiveWorkerState.Preparing);
                double archiveSize = _storageManager.GetFileSize(_archiveFileName);

                using (var streamReader = new StreamReader(_storageManager.GetAbsolutePath(_archiveFileName)))
                using (var jsonReader = new JsonTextReader(streamReader) { SupportMultipleContent = true })
                {
                    var serializer = new JsonSerializer();
                    float holderSize = -1f;
                    int parsedCount = 0;

                    while (jsonReader.Read())
                    {
                        // Tokens are skipped until an object starts. Deserialize then consumes
                        // that whole object, so each object's fields are not visited again by the
                        // loop.
                        if (jsonReader.TokenType != JsonToken.StartObject)
                            continue;

                        try
                        {
                            // The count goes up before deserializing, so objects that fail to
                            // parse still advance the progress estimate.
                            parsedCount++;
                            // Newtonsoft honours the DataContract and DataMember names on the
                            // nested classes, so the JSON keys are "id", "translations", "hash"
                            // and "items".
                            var holder = serializer.Deserialize<CustomTranslationsHolder>(jsonReader);
                            if (holder != null)
                            {
                                _translationWriter.SetCustomTranslations(holder.CoId,
                                    holder.Translations.Items.Cast<CustomTranslation>().ToList(),
                                    holder.Translations.Hash);
                                _logger.Trace($"Success parsing translations for coId = {holder.CoId}");

                                // Only the first holder is re-serialized, and its UTF-8 byte
                                // length becomes the assumed size of every object. This avoids
                                // serializing each one.
                                if (holderSize < 0f)
                                {
                                    var json = JsonConvert.SerializeObject(holder);
                                    holderSize = Encoding.UTF8.GetByteCount(json);
                                }

                                // Progress is the estimated bytes parsed divided by the file size.
                                // For example, with a holder size of 2000, 5 parsed and an archive
                                // of 100000 bytes, the result is 10%. It is capped at 99 so
                                // Preparing never claims completion before Success.
                                RaiseStateChangedEvent(ArchiveWorkerState.Preparing,
                                    (int)Math.Min(holderSize * parsedCount / archiveSize * 100d, 99d));
                            }
                        }
                        catch (Exception e)
                        {
                            // A bad object is logged and skipped, and parsing continues with the
                            // next one.
                            _logger.Error("Wrong parsing: " + e.Message + " " + e.StackTrace, e);
                        }
                    }
                }

                // If no custom object is named "major_model", -1 is passed on as the major model
                // id.
                var majorCoId = _objectController.GetCustomObjectBy("major_model")?.Id ?? -1;
                _translationController.SetMajorModel(majorCoId);
                DeleteOrCompressArchive();
                RaiseStateChangedEvent(ArchiveWorkerState.Success);
                return;
            }

            RaiseStateChangedEvent(ArchiveWorkerState.Failed);
        }

        /// <summary>
        /// With SaveCompressedMetaArchive set, the archive is compressed into logs.zip under the
        /// MetroLogs directory in storage. Otherwise it is deleted.
        /// </summary>
        private void DeleteOrCompressArchive()
        {
            if (_syncCoSettings.SaveCompressedMetaArchive)
            {
                _logger.Debug("Complete parsing archive and compress it");
                var source = _storageManager.GetAbsolutePath(_archiveFileName);
                var destination = Path.Combine(_storageManager.GetAbsolutePath(LogsDirectoryName), LogsZipFileName);
                _storageManager.CompressFile(source, destination);
            }
            else
            {
                _logger.Debug("Complete parsing archive and delete it");
                _storageManager.DeleteFile(_archiveFileName);
            }
        }

        private void RaiseDownloadProgressChangedEvent(int percents)
        {
            _logger.Trace($"Download progress {percents}%");
            DownloadProgressChangedEvent?.Invoke(this, new IntEventArgs(percents));
        }

        /// <summary>
        /// A percents value of -1 means no percentage, and the log line then omits it. Listeners
        /// still receive -1 in the event arguments.
        /// </summary>
        private void RaiseStateChangedEvent(ArchiveWorkerState state, int percents = -1)
        {
            _logger.Trace(state.GetDescription() + (percents < 0 ? string.Empty : $" {percents}%"));
            StateChangedEvent?.Invoke(this, new StateEventArgs(state, percents));
        }

        [DataContract]
        private class CustomTranslationsHolder
        {
            [DataMember(Name = "id")]
            public int CoId { get; set; }
            [DataMember(Name = "translations")]
            public ModelTranslations Translations { get; set; }
        }

        [DataContract]
        private class ModelTranslations
        {
            [DataMember(Name = "hash")]
            public string Hash { get; set; }
            [DataMember(Name = "items")]
            public IList<CustomTranslationWrapper> Items { get; set; }
        }

        /// <summary>
        /// Items are deserialized as this subclass and cast back to CustomTranslation before being
        /// written.
        /// </summary>
        [DataContract]
        private class CustomTranslationWrapper : CustomTranslation
        {
        }
    }
}
