/*
 * Builds a debug menu with two force-sync actions and connects them to the custom object metadata
 * and custom record synchronisation services. RequestDebugMode raises DebugModeData with the menu
 * entries. Picking the metadata entry builds a list with one entry per object plus an All entry,
 * shown through ShowChooseCoMetaDialog. Each sync start first checks the service states for BUSY.
 * It then attaches start and stop handlers, which report progress through ShowToast and are
 * detached again by the time the stop event has fired.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Presenters.DebugMode;
using Zenralix.Interfaces.Presenters.DebugMode.Beans;
using Zenralix.Interfaces.Presenters.DebugMode.EventsArgs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Presenters.DebugMode.Standard {
    public class DebugModePresenterStandard : IDebugModePresenter {
        /// <summary>
        /// Runs the record sync; its States are checked for BUSY before a new run is started.
        /// </summary>
        private readonly ICustomRecordSynchronisationService _recordSyncService;
        private readonly ICustomObjectSynchronisationServiceExtended _modelSyncService;
        private readonly ICustomObjectController _objectController;
        private readonly IL10NProvider _l10NProvider;

        public DebugModePresenterStandard(
            ICustomRecordSynchronisationService recordSyncService,
            ICustomObjectSynchronisationServiceExtended modelSyncService,
            ICustomObjectController objectController,
            IL10NProvider l10NProvider) {
            _recordSyncService = recordSyncService;
            _modelSyncService = modelSyncService;
            _objectController = objectController;
            _l10NProvider = l10NProvider;
        }

#pragma warning disable 067
        /// <summary>
        /// Carries the menu entries built by RequestDebugMode; with no subscriber, raising it does
        /// nothing.
        /// </summary>
        public event EventHandler<DebugModeArgs> DebugModeData;
#pragma warning restore 067

        /// <summary>
        /// View callbacks; each is invoked with ?.Invoke, so any left unset is skipped.
        /// </summary>
        public Action<IList<DebugModeModelItem>> ShowChooseCoMetaDialog { get; set; }
        public Action<string> ShowToast { get; set; }
        public Action<string> ShowWarningToast { get; set; }

        public void RequestDebugMode() {
            // Each entry pairs a label with the method run when it is picked; nothing syncs until
            // the view calls one.
            var debugModeItems = new List<DebugModeItem> {
                new DebugModeItem(
                    "Force sync CO meta",
                    BuildAndShowChooseCoMetaDialog),
                new DebugModeItem(
                    "Force sync CO records",
                    StartSyncCoRecords)
            };

            RaiseDebugModeDataEvent(new DebugModeArgs(debugModeItems));
        }

        private void RaiseDebugModeDataEvent(DebugModeArgs args) {
            DebugModeData?.Invoke(this, args);
        }

        private void BuildAndShowChooseCoMetaDialog() {
            // One entry per custom object, each closure capturing its own co, so picking it syncs
            // only that object's id.
            var models = _objectController.GetCustomObjects()
                .Select(co => {
                    return new DebugModeModelItem(
                        GetModelName(co),
                        () => StartSyncCoModels(co.Id));
                })
                .ToList();

            // Inserted at index 0 so All heads the list; it passes -1 in place of an object id.
            models.Insert(0, new DebugModeModelItem(
                "All",
                () => StartSyncCoModels(-1)));

            ShowChooseCoMetaDialog?.Invoke(models);
        }

        private string GetModelName(Zenralix.Interfaces.Components.Custom.Objects.Models.Beans.CustomObject co) {
            // Looks up the localized plural under the object's id, with the first non-null of
            // Plural, Singular and Name as the default; e.g. Plural null and Singular "Visit" give
            // "Visit".
            return _l10NProvider.GetStringFor(
                co.Id,
                "object.plural",
                co.Plural ?? co.Singular ?? co.Name);
        }

        private void StartSyncCoRecords() {
            // If any state of the record service is BUSY, only a warning toast is shown and no
            // handlers are attached.
            bool isBusy = _recordSyncService.States.Any(x => x.State == ServiceStateValue.BUSY);
            if (isBusy) {
                ShowWarningToast?.Invoke(_l10NProvider.GetStringFor(
                    "another_synch_in_progress",
                    "Another synchronization is in progress"));
                return;
            }

            // Handlers are attached just before the start so the toasts follow this run;
            // OnStopRecordSync detaches both of them.
            _recordSyncService.StartSynchronisationEvent += OnStartRecordSync;
            _recordSyncService.StopSynchronisationEvent += OnStopRecordSync;
            _recordSyncService.SyncCustomRecords();
        }

        private void StartSyncCoModels(int id) {
            bool isBusy = _modelSyncService.States.Any(x => x.State == ServiceStateValue.BUSY);

            if (isBusy) {
                ShowWarningToast?.Invoke(_l10NProvider.GetStringFor(
                    "another_synch_in_progress",
                    "Another synchronization is in progress"));
                return;
            }

            // Each model handler detaches only itself, so the start handler is gone after the
            // first start event and the stop handler after the stop event.
            _modelSyncService.StartSynchronisationEvent += OnStartModelSync;
            _modelSyncService.StopSynchronisationEvent += OnStopModelSync;
            _modelSyncService.SyncCOResources(id);
        }

        private void OnStartRecordSync(object sender, Interfaces.Components.Globals.CustomEventArgs.StringEventArgs args) {
            ShowToast?.Invoke("Sync CO records started");
        }

        private void OnStopRecordSync(object sender, Interfaces.Components.Globals.CustomEventArgs.StringEventArgs args) {
            _recordSyncService.StartSynchronisationEvent -= OnStartRecordSync;
            _recordSyncService.StopSynchronisationEvent -= OnStopRecordSync;
            ShowToast?.Invoke("Sync CO records ended");
        }

        private void OnStartModelSync(object sender, CustomObjectSynchronisationServiceEventArgs args) {
            _modelSyncService.StartSynchronisationEvent -= OnStartModelSync;
            ShowToast?.Invoke("Sync CO meta data started");
        }

        private void OnStopModelSync(object sender, CustomObjectSynchronisationServiceEventArgs args) {
            _modelSyncService.StopSynchronisationEvent -= OnStopModelSync;
            ShowToast?.Invoke("Sync CO meta data ended");
        }
    }
}
