/*
 * Runs one synchronisation pass for users and then remote settings, publishing a two-entry state
 * list (Users, Settings) through StateChangedEvent after each stage. A pass is skipped when the
 * remote host is offline, or when remote settings call for an archive-based metadata download that
 * has not finished yet. Otherwise the pass resets the states, runs the users sync and then the
 * settings sync, each a blocking call on its controller. The shared States list is rebuilt between
 * steps, so subscribers see WillSync and then Synchronised or Wrong for each resource.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers.Beans.Attributes;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Users.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;

namespace Zenralix.Implementations.Components.Services.ResourcesSynchronisation.Standard
{
    /// <inheritdoc />
    public class ResourcesSynchronisationServiceStandard : IResourcesSynchronisationService
    {
        #region Services

        IUserController _userController;
        IRemoteSettingsController _remoteSettingsController;
        IServerTimeProviderReadOnly _serverTimeProvider;
        IInternetConnectionChecker _internetConnectionChecker;
        ISyncCoSettings _syncCoSettings;
        #endregion

        #region Commands

        /// <summary> Logger </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ResourcesSynchronisationServiceStandard>();
        #endregion

        /// <summary>
        /// Holds the latest state for each resource, with Users first and Settings second. Both
        /// entries start at None, stamped with local device time; every later entry is stamped with
        /// server time from the time provider.
        /// </summary>
        public IList<ServiceState> States { get; } = new List<ServiceState>
        {
            new ServiceState(ServiceStateResource.Users, ServiceStateValue.None, DateTime.Now),
            new ServiceState(ServiceStateResource.Settings, ServiceStateValue.None, DateTime.Now)
        };

        /// <summary> Constructor </summary>
        /// <param name="userController"> User Controller (single) </param>
        public ResourcesSynchronisationServiceStandard(
            IUserController userController,
            IRemoteSettingsController remoteSettingsController,
            IServerTimeProviderReadOnly serverTimeProvider,
            IInternetConnectionChecker internetConnectionChecker,
            ISyncCoSettings syncCoSettings)
        {
            _userController = userController; 
            _remoteSettingsController = remoteSettingsController;
            _serverTimeProvider = serverTimeProvider;
            _internetConnectionChecker = internetConnectionChecker;
            _syncCoSettings = syncCoSettings;
        }

        #region IResourcesSynchronisationService members

        /// <inheritdoc />
        public event EventHandler<ServiceStatesArgs> StateChangedEvent;

        /// <inheritdoc />
        public void SyncResources()
        {
            // IsOffline is checked first, so remote settings are not read at all when there is no
            // connection.
            if (IsOffline() || CheckNeedRestartSync())
            {
                Logger.Debug("Skip iteration");
                return;
            }

            PrepareForSync();
            SyncUsers();
            SyncSettings();
        }

        #endregion

        #region Core

        /// <summary> Check offline connection </summary>
        private bool IsOffline()
        {
            return _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;
        }


        private bool CheckNeedRestartSync()
        {
            return IsMetaArchiveDownloading();
        }

        private bool IsMetaArchiveDownloading()
        {
            // True only while an archive download is allowed and the settings record that the meta
            // archive has not been downloaded yet; the whole pass waits until then.
            return CanDownloadByArchive() && !_syncCoSettings.IsMetaArchiveWasDownloaded;
        }

        private bool CanDownloadByArchive()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            if (!string.IsNullOrEmpty(remoteSettings.CoSync))
            {
                try
                {
                    // The setting is read as a number whose tens part selects the mode: "23" gives
                    // 23 / 10 = 2. Text that is not a number, or is too large for an int, throws
                    // into the catch below, so the method returns false.
                    var coSync = Convert.ToInt32(remoteSettings.CoSync);
                    var firstLevel = coSync / 10;
                    if (firstLevel == (int)CoSyncMode.Archives) return true;
                    // In conditional mode the local SyncCoMetaArchive flag decides; any other tens
                    // value matches neither branch and falls through to false.
                    if (firstLevel == (int)CoSyncMode.Conditional) return _syncCoSettings.SyncCoMetaArchive;
                }
                catch (Exception e)
                {
                    Logger.Error($"Wrong co_sync setting '{remoteSettings.CoSync}' " +
                                 $"throw {e.Message} {e.StackTrace}", e);
                }
            }
            return false;
        }

        /// <summary> Clear state and send first </summary>
        private void PrepareForSync()
        {
            // The list is rebuilt rather than edited, and the event is given this same list
            // instance, not a copy made here.
            States.Clear();
            States.Add(new ServiceState(ServiceStateResource.Users, ServiceStateValue.WillSync, _serverTimeProvider.CurrentTime));
            States.Add(new ServiceState(ServiceStateResource.Settings, ServiceStateValue.None, _serverTimeProvider.CurrentTime));

            RaiseStateChangedEvent(States);
        }

        /// <summary> Start User sync process </summary>
        private void SyncUsers()
        {
            var userResult = _userController.SyncUsersSync();

            States.Clear();
            // SyncUsers must run before SyncSettings, because SyncSettings copies this Users entry
            // forward.
            States.Add(GetStateBy(ServiceStateResource.Users, userResult));
            States.Add(new ServiceState(ServiceStateResource.Settings, ServiceStateValue.WillSync, _serverTimeProvider.CurrentTime));

            RaiseStateChangedEvent(States);
        }

        /// <summary> Start Settings sync process </summary>
        private void SyncSettings()
        {
            var settingResult = _remoteSettingsController.SyncRemoteSettingsSync();

            // Keeps the Users result from SyncUsers so the final list still holds both resources;
            // if no Users entry existed, null would be added.
            var firstState = States.FirstOrDefault(x => x.Resource == ServiceStateResource.Users);
            States.Clear();
            States.Add(firstState);
            States.Add(GetStateBy(ServiceStateResource.Settings, settingResult));

            // Unlike the earlier stages, only the Settings entry is published here, in a new list,
            // while States itself keeps both entries.
            RaiseStateChangedEvent(States.Where(x => x.Resource == ServiceStateResource.Settings).ToList());
        }

        /// <summary> Get new state by syncronize operation result </summary>
        private ServiceState GetStateBy(ServiceStateResource resource, ResourceOperationResult operationResult)
        {
            // Online and OnlyLocalChanged both count as success; every other status maps to Wrong.
            switch (operationResult.Status)
            {
                case Interfaces.Components.Globals.Statuses.ResourceAccess.Online:
                case Interfaces.Components.Globals.Statuses.ResourceAccess.OnlyLocalChanged:
                    return new ServiceState(resource, ServiceStateValue.Synchronised, _serverTimeProvider.CurrentTime);
                default:
                    return new ServiceState(resource, ServiceStateValue.Wrong, _serverTimeProvider.CurrentTime);
            }
        }

        /// <summary> Invoke event </summary>
        /// <param name="states"> Current states </param>
        private void RaiseStateChangedEvent(IList<ServiceState> states)
        {
            StateChangedEvent?.Invoke(this, new ServiceStatesArgs(states));
        }
        #endregion
    }
}
