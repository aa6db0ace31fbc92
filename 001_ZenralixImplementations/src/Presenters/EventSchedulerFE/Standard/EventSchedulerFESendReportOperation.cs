/*
 * Sends the current event's report once its mandatory fields have been checked. If all are filled,
 * the report goes out on a background task. Otherwise, an event that allows partial reports asks
 * the user through AskSendPartialReport, whose confirm callback is the same background send, and
 * any other event gets an alert. Before creating the report, the background task stores the device
 * location on the event and flags it when the site is too far away. The three view callbacks
 * default to stubs, so unset ones can be invoked without null checks.
 */
using Zenralix.Interfaces.Components.Beans.FlexObjects.AttributeTypes;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using System;

namespace Zenralix.Implementations.Presenters.EventSchedulerFE.Standard {
    public class EventSchedulerFESendReportOperation : IEventSchedulerFESendReportOperation{

        public Action<string> ShowAlert { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Defaults to the local NullAction, which only logs and never calls the callback, so a
        /// partial send cannot start unless the view assigns this.
        /// </summary>
        public Action<string, Action> AskSendPartialReport { get; set; } = NullAction;

        public Action CloseReport { get; set; } = ActionStub.NullAction;

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<EventSchedulerFESendReportOperation>();

        private readonly IEventController _eventController;

        private readonly IEventSchedulerFEPresenterData _presenterData;

        private readonly ILocationProvider _locationProvider;

        private readonly ISlSiteController _siteController;

        private readonly IL10NProvider _l10NProvider;

        public EventSchedulerFESendReportOperation(
            IEventController eventController,
            ILocationProvider locationProvider,
            ISlSiteController siteController,
            IEventSchedulerFEPresenterData presenterData,
            IL10NProvider l10NProvider) {
            _eventController = eventController;
            _locationProvider = locationProvider;
            _siteController = siteController;
            _presenterData = presenterData;
            _l10NProvider = l10NProvider;
        }
        public void SendReport() {
            // Equal counts mean every mandatory field is filled, e.g. 3 of 3; 2 of 3 goes to
            // SendNotFilledReport.
            if (_presenterData.CurrentEvent.MandatoryCount == _presenterData.CurrentEvent.MandatoryFilled) {
                Logger.Debug($"All {_presenterData.CurrentEvent.MandatoryCount} Mandatory Filled");
                SendReportInBackground();
            } else {
                Logger.Debug($"Mandatory count ={_presenterData.CurrentEvent.MandatoryCount}, " +
                    $"Filled Mandatory count ={_presenterData.CurrentEvent.MandatoryFilled}");
                SendNotFilledReport();
            }
        }

        private void SendReportInBackground() {
            Logger.Debug("SendReportInBackground");
            // The task is not awaited: CloseReport runs right after scheduling, and the report
            // result is only logged.
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                AddWrongLocation();
                ResourceOperationResult createReportSyncResult = _eventController.CreateReportSync(_presenterData.CurrentEvent);
                Logger.Debug("SendReportInBackground result is = " + createReportSyncResult.Status.GetDescription());
            });
            CloseReport.Invoke();
        }

        private void AddWrongLocation() {
            // Without a location provider, an all-zero point is used.
            LocationPoint locationPoint = _locationProvider != null
                ? _locationProvider.GetActualLocationPoint()
                : new LocationPoint(0d, 0d, 0d, 0, "", 0d, 0, false, false, default(DateTime));
            // Stays null, meaning no wrong-location reason, unless a site is present and far away.
            WrongLocationAttribute locationAttribute = null;
            if (_presenterData.IsSitePresent) {
                var la2 = locationPoint.Longitude;
                var lo2 = locationPoint.Latitude;
                var site = _siteController.GetSlSiteBy(_presenterData.CurrentEvent.Site.id);
                var la1 = site.LocationPoint.Long;
                var lo1 = site.LocationPoint.Lat;
                // Distance between the device point and the site's stored point; above 1000, in
                // the unit DeterminingDistances returns, the event gets a localized wrong-location
                // reason.
                double distance = PositioningExtension.DeterminingDistances(la2, lo2, la1, lo1);
                if (distance > 1000d) {
                    locationAttribute = new WrongLocationAttribute() {
                        WrongLocationReason = _l10NProvider.GetStringFor("users_not_prompted", "Users not being prompted for reason")
                    };
                }
            }
            // Reached whether or not a site is present, so the point is stored on every send, with
            // a null attribute when no reason applies.
            _eventController.SetLocationAttribute(_presenterData.CurrentEvent.Id, locationPoint, locationAttribute);
        }

        private void SendNotFilledReport() {
            // CanPartial decides between asking for confirmation and refusing the send outright.
            if (_presenterData.CurrentEvent.CanPartial) {
                Logger.Trace("AskSendPartialReport");
                string partialReportMessage = _l10NProvider.GetStringFor("send_partially_completed_report", "The report is only partially complete. Are you sure you want to send this report?");
                // SendReportInBackground is the confirm action, so the send happens only if the
                // view runs it.
                AskSendPartialReport(partialReportMessage, SendReportInBackground);
            } else {
                Logger.Trace("ShowAlert(AllMandatoryFieldsAreNotFilled)");
                ShowAlert(_l10NProvider.GetStringFor("fill_all_report_mandatory_fields", "Please fill all mandatory fields before sending report"));
            }
        }
        private static void NullAction(string arg1, Action arg2) {
            Logger.Debug("AskSendPartialReport stub");
        }
    }

}
