/*
 * Turns a stored custom-object view into what the screen shows, and routes links clicked inside
 * report pages. RequestToBuildViewData stores the object and view ids in fields and looks up the
 * view, syncing views once if it is missing. Depending on the view type, it either hands
 * navigation to a callback or, for reports, syncs and loads the report and raises
 * DataSetChangedEvent with an entity built from it. Chart reports are wrapped into standalone HTML
 * pages that load Highcharts scripts, and summary reports may first download their image. The host
 * should assign the Action properties and subscribe to the event before calling in; most callbacks
 * are invoked with ?., so unassigned ones are skipped. OnLinkClicked matches a path against two
 * patterns and opens either a grid view or an edit form.
 */
namespace Zenralix.Implementations.Presenters.CoReportPresenter.Standard
{
    using System;
    using System.Text.RegularExpressions;
    using Interfaces.Components.CommonComponents.IL10NProviders;
    using Interfaces.Components.CommonComponents.InternetConnectionChecker;
    using Interfaces.Components.Custom.CoReports.Controllers;
    using Interfaces.Components.Custom.Fields.Models.Beans;
    using Interfaces.Components.Custom.Instances.Controllers;
    using Interfaces.Components.Custom.Instances.Models.Beans;
    using Interfaces.Components.Custom.Objects.Controllers;
    using Interfaces.Components.Custom.Views.Controllers;
    using Interfaces.Components.Custom.Views.Models.Beans;
    using Interfaces.Components.Globals.Extensions;
    using Interfaces.Components.Logger;
    using Interfaces.Components.Network.TransmissionManagers;
    using Interfaces.Components.TimeProviders;
    using Interfaces.Presenters.CoReportPresenter;
    using Interfaces.Presenters.CoReportPresenter.Beans;
    using Interfaces.Presenters.CoReportPresenter.EventsArgs;
    using Interfaces.Presenters.Settings;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.IO;
    using Interfaces.Components.CommonComponents;
    using System.Collections.Generic;
    using System.Linq;
    using Interfaces.Components.Custom.CoReports.Models.Beans;

    public class CoReportPresenter : ICoReportPresenter
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CoReportPresenter>();
        /// <summary>
        /// Matches grid-view links anywhere in the path: for "/co/tasks/grid/open", group 2 is
        /// "tasks" and group 4 is "open". Both groups are greedy, so in "/co/a/grid/b/grid/c" group
        /// 2 becomes "a/grid/b" and group 4 becomes "c".
        /// </summary>
        private const string ViewPattern = @"(\/co\/)(.+)(\/grid\/)(.+)";
        /// <summary>
        /// Matches edit-form links: for "/co/tasks/42/edit", group 2 is "tasks" (the key passed to
        /// GetCustomObjectBy) and group 4 is "42" (the instance id). It is only tried after
        /// ViewPattern fails to match.
        /// </summary>
        private const string FormPattern = @"(\/co\/)(.+)(\/)(.+)(\/)(edit)";

        private readonly ICustomViewController _viewController;
        private readonly ICustomObjectController _objectController;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICoReportController _coReportController;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly ISettingsPresenter _settingsPresenter;
        private readonly IFileTransmissionManager _fileTransmissionManager;
        private readonly IStorageManager _storageManager;
        private readonly IL10NProvider _l10NProvider;
        private readonly IInternetConnectionChecker _internetConnectionChecker;

        /// <summary>
        /// Ids of the request being built. RequestToBuildViewData sets them first, and GetView and
        /// SetTitle read them, so those helpers depend on that assignment having happened.
        /// </summary>
        private int _coId;
        private int _viewId;
        /// <summary>
        /// False while a build is in progress, including while a summary image download is pending.
        /// Together with _viewId, it lets RequestToBuildViewData drop a repeated request for the
        /// same view.
        /// </summary>
        private bool _isNetOperationComplete = true;

        public CoReportPresenter(
            ICustomViewController viewController,
            ICustomObjectController objectController,
            ICustomInstanceController instanceController,
            ICoReportController coReportController,
            IServerTimeProviderReadOnly serverTimeProvider,
            ISettingsPresenter settingsPresenter,
            IFileTransmissionManager fileTransmissionManager,
            IStorageManager storageManager,
            IL10NProvider l10NProvider,
            IInternetConnectionChecker internetConnectionChecker)
        {
            _viewController = viewController;
            _objectController = objectController;
            _instanceController = instanceController;
            _coReportController = coReportController;
            _serverTimeProvider = serverTimeProvider;
            _settingsPresenter = settingsPresenter;
            _fileTransmissionManager = fileTransmissionManager;
            _storageManager = storageManager;
            _l10NProvider = l10NProvider;
            _internetConnectionChecker = internetConnectionChecker;
        }

        public event EventHandler<CoReportEntityArgs> DataSetChangedEvent;

        /// <summary>
        /// Queries the connection checker again on every read. The sync, alert and toast decisions
        /// within one build can therefore see different states if connectivity changes between
        /// them.
        /// </summary>
        private bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.NotReachable;

        public Action ShowSpinner { get; set; }

        public Action HideSpinner { get; set; }

        public Action<string> ShowErrorMessage { get; set; }

        public Action<string> ShowToast { get; set; }

        public Action<string> ShowAbsentDataMessage { get; set; }

        public Action<int, int, string> OpenView { get; set; }

        public Action<int, int> OpenForm { get; set; }

        public Action<int, int> SwitchView { get; set; }

        public Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }

        public Action<int, int, int, int, int> OpenMapCo2View { get; set; }

        public Action<string> UpdateTitle { get; set; }

        /// <summary>
        /// Results reach the host through callbacks and DataSetChangedEvent rather than a return
        /// value. Any exception inside is logged and shown through ShowErrorMessage instead of
        /// propagating.
        /// </summary>
        public void RequestToBuildViewData(int coId, int viewId)
        {
            // Ignores a repeat call for the same view while the previous one is still running. A
            // call for a different view id proceeds and overwrites _coId and _viewId even if the
            // earlier build has not finished.
            if (!_isNetOperationComplete && _viewId == viewId)
            {
                return;
            }

            _isNetOperationComplete = false;

            _coId = coId;
            _viewId = viewId;

            ShowSpinner?.Invoke();

            try
            {
                // Throws when the view cannot be found even after a sync; the catch below turns
                // that into an error message.
                var view = GetView();

                switch (view.ViewType)
                {
                    case CustomViewType.Grid:
                        // Control is handed to SwitchView and the method returns early, so the
                        // final HideSpinner call below is skipped for grid views.
                        SwitchView?.Invoke(_coId, _viewId);
                        _isNetOperationComplete = true;
                        return;
                    case CustomViewType.Report:
                        SetTitle();

                        // The report is refreshed from the server only when online; offline,
                        // whatever copy GetCoReport returns is used as is.
                        if (IsOffline == false)
                        {
                            _coReportController.SyncCoReportSync(view.ReportAlias);
                        }

                        // A null result means nothing is available under the view's ReportAlias,
                        // even after the sync above.
                        var report = _coReportController.GetCoReport(view.ReportAlias);

                        if (report is null)
                        {
                            ShowAbsentDataMessage?.Invoke(_l10NProvider.GetStringFor("co_report_absent_err_msg", "Data source is not available"));
                        }
                        else
                        {
                            // Only offline builds carry an alert, built from the report's Time via
                            // ToFormat with the server's current time; online, the alert is null.
                            var alertMessage = IsOffline ? string.Format(_l10NProvider.GetStringFor("co_report_date_creation", "An actual date of the report creation is {0}"), report.Time.ToFormat(_serverTimeProvider.CurrentTime)) : null;

                            switch (report.Type)
                            {
                                case CoReportType.Unknown:
                                    ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("unknown_report_type", "Unknown report type"));
                                    break;
                                case CoReportType.Custom:
                                    // Custom report data is JSON, and its gauge_type property
                                    // decides between a set of gauge charts and a summary object.
                                    var charts = JObject.Parse(report.Data);
                                    var type = (string)charts.SelectToken("gauge_type");

                                    // Gauge data holds charts under the keys "0", "1", ... next to
                                    // gauge_type, so {"gauge_type":"gauge","0":{...},"1":{...}}
                                    // yields two wrapped pages.
                                    if (Equals(type, "gauge") || Equals(type, "solidgauge"))
                                    {
                                        var chartsData = new List<string>();
                                        var i = 0;
                                        CoReportAppearance title = null;
                                        JToken chart;

                                        // Walks the numbered keys until the first missing one, so
                                        // keys 0 and 2 without 1 stop after key 0.
                                        // GetAndEraseTitle runs on every pass, including the final
                                        // null token, and keeps the first title found while
                                        // clearing each chart's own title before it is wrapped.
                                        do
                                        {
                                            chart = charts.SelectToken($"{i++}");
                                            title = GetAndEraseTitle(chart, title);

                                            if (chart != null)
                                            {
                                                chartsData.Add(WrapReportData(chart.ToString()));
                                            }
                                        }
                                        while (chart != null);

                                        // When no numbered charts are found, the whole report
                                        // JSON, gauge_type included, is wrapped as a single chart.
                                        if (chartsData.Count == 0)
                                        {
                                            chartsData.Add(WrapReportData(report.Data));
                                        }

                                        RaiseDataSetChangedEvent(new CoReportEntity
                                        {
                                            Type = report.Type,
                                            Title = title,
                                            Data = chartsData,
                                            AlertMessage = alertMessage
                                        });
                                    }
                                    else
                                    {
                                        // Non-gauge custom data is read as a summary whose
                                        // optional image is pointed at a local file path before
                                        // the event is raised.
                                        var summary = JsonConvert.DeserializeObject<CoReportSummary>(report.Data);

                                        if (summary.Image != null && !string.IsNullOrEmpty(summary.Image.Source))
                                        {
                                            // Only the file name of the image source is kept
                                            // locally, so sources with the same name in different
                                            // folders map to one local file.
                                            var fileName = Path.GetFileName(summary.Image.Source);

                                            // A missing local copy is downloaded from the settings
                                            // Host string followed by the image's source path.
                                            if (_storageManager.IsFileExist(fileName) == false)
                                            {
                                                var host = _settingsPresenter.Host;
                                                var fileUri = host + summary.Image.Source;

                                                // The completion callback does not check its success
                                                // argument: it points Source at the local path,
                                                // raises the event, marks the operation complete and
                                                // hides the spinner.
                                                _fileTransmissionManager.DownloadFileAsync(
                                                    fileUri,
                                                    (success, nameOfFile) =>
                                                    {
                                                        summary.Image.Source = _storageManager.GetAbsolutePath(fileName);

                                                        RaiseDataSetChangedEvent(new CoReportEntity
                                                        {
                                                            Type = report.Type,
                                                            Summary = summary,
                                                            AlertMessage = alertMessage
                                                        });

                                                        _isNetOperationComplete = true;
                                                        HideSpinner?.Invoke();
                                                    },
                                                    (percent, nameOfFile) => { },
                                                    0,
                                                    0
                                                );

                                                // Returns before the method's end, so the spinner
                                                // stays visible and _isNetOperationComplete stays
                                                // false until the download callback runs; a repeat
                                                // request for this view is dropped meanwhile.
                                                return;
                                            }

                                            // The file is already stored, so its absolute local
                                            // path is used directly.
                                            summary.Image.Source = _storageManager.GetAbsolutePath(fileName);
                                        }

                                        RaiseDataSetChangedEvent(new CoReportEntity
                                        {
                                            Type = report.Type,
                                            Summary = summary,
                                            AlertMessage = alertMessage
                                        });
                                    }
                                    break;
                                case CoReportType.Html:
                                    // HTML reports go through the same chart page as gauges, so
                                    // report.Data is inlined as the JavaScript value of the chart
                                    // options.
                                    RaiseDataSetChangedEvent(new CoReportEntity
                                    {
                                        Type = report.Type,
                                        Data = new List<string> { WrapReportData(report.Data) },
                                        AlertMessage = alertMessage
                                    });
                                    break;
                                case CoReportType.Plain:
                                    // Plain reports are passed through without wrapping.
                                    RaiseDataSetChangedEvent(new CoReportEntity
                                    {
                                        Type = report.Type,
                                        Data = new List<string> { report.Data },
                                        AlertMessage = alertMessage
                                    });
                                    break;
                                // An enum value with no case lands here; the catch below logs it
                                // and shows the exception message.
                                default: throw new ArgumentOutOfRangeException();
                            }
                        }

                        // The offline toast follows every report outcome, absent data included,
                        // except the path that returned early for an image download.
                        if (IsOffline)
                        {
                            ShowToast?.Invoke(_l10NProvider.GetStringFor("internet_not_available", "Internet is not available"));
                        }

                        _isNetOperationComplete = true;
                        break;
                    case CustomViewType.Map:
                        // The map screen receives empty strings, 0 and FormModes.Create for its
                        // remaining parameters.
                        OpenMapView?.Invoke(_coId, _viewId, string.Empty, string.Empty, string.Empty, 0, FormModes.Create);
                        _isNetOperationComplete = true;
                        return;
                    case CustomViewType.Co2Map:
                        HideSpinner();
                        // All three Co2 map parameters are passed as 0.
                        const int groupBy = 0, fieldId = 0, valueAndUnitId = 0;
                        OpenMapCo2View?.Invoke(_coId, _viewId, groupBy, fieldId, valueAndUnitId);
                        _isNetOperationComplete = true;
                        return;
                    default:
                        // Any other view type is logged and reported, and unlike the navigation
                        // branches it still reaches HideSpinner below.
                        Logger.Error("Wrong view type");
                        ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("wrong_view_type", "Wrong view type"));
                        _isNetOperationComplete = true;
                        break;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the view lookup exception, ends the build and clears the
                // in-progress flag, so the same view can be requested again.
                Logger.Error(e.Message + " " + e.StackTrace, e);
                ShowErrorMessage?.Invoke(e.Message);
                _isNetOperationComplete = true;
            }

            HideSpinner?.Invoke();
        }

        public void OnLinkClicked(string path, string query)
        {
            // The grid-view pattern is tried first, and the form pattern only if it fails. A path
            // matching neither is reported together with the raw path.
            var result = Regex.Match(path, ViewPattern);

            if (result.Success)
            {
                TryOpenView(result, query);
                return;
            }

            result = Regex.Match(path, FormPattern);

            if (result.Success)
            {
                TryOpenForm(result);
                return;
            }

            Logger.Debug("Wrong link path: '" + path + "'");
            ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("wrong_link_path", "Wrong link path") + ": '" + path + "'");
        }

        /// <summary>
        /// Splits at the first '?': "/co/tasks/grid/open?s=1" gives path "/co/tasks/grid/open" and
        /// query "s=1". With no '?', or a '?' at index 0, the whole string is treated as the path
        /// and the query is empty.
        /// </summary>
        public void OnLinkClicked(string pathAndQuery)
        {
            var queryIndex = pathAndQuery.IndexOf('?');
            var path = queryIndex > 0 ? pathAndQuery.Substring(0, queryIndex) : pathAndQuery;
            var query = queryIndex > 0 ? pathAndQuery.Substring(queryIndex + 1) : string.Empty;

            OnLinkClicked(path, query);
        }

        private void SetTitle()
        {
            // Looks up the localized title for the object's id, with its Plural as the fallback. A
            // missing object uses id -1 and a null fallback, and a null result falls back to the
            // localized "unknown" string.
            var customObject = _objectController.GetCustomObjectBy(_coId);
            var title = _l10NProvider.GetStringFor(customObject?.Id ?? -1, "object.plural", customObject?.Plural) ?? _l10NProvider.GetStringFor("unknown", "Unknown");

            UpdateTitle?.Invoke(title);
        }

        /// <summary>
        /// Reads the view locally; on a miss it syncs views for the object once and retries,
        /// throwing a localized error if the view is still absent.
        /// </summary>
        private CustomView GetView()
        {
            var customView = _viewController.GetEntryBy(_coId, _viewId);

            if (customView != null)
            {
                return customView;
            }

            _viewController.SyncForCoBySync(_coId, 0);
            customView = _viewController.GetEntryBy(_coId, _viewId);

            if (customView is null)
            {
                throw new Exception(string.Format(_l10NProvider.GetStringFor("cant_find_view_by_ids", "Can't find view with specif id = {0}, coId = {1}"), _viewId, _coId));
            }

            return customView;
        }

        private void RaiseDataSetChangedEvent(CoReportEntity entity)
        {
            DataSetChangedEvent?.Invoke(this, new CoReportEntityArgs(entity));
        }

        /// <summary>
        /// Builds a full HTML page that assigns reportData to a JavaScript variable and renders it
        /// into the 'container' div with Highcharts.chart. The script clears any fixed chart size
        /// and forces legend word wrapping. Vertical legends get 33% width when not centred;
        /// otherwise they use 16 symbols with 8 margins, capping height at 6*16+4*8 = 128. Inside
        /// pie labels get distance '-48%' when the chart has events without load, and tooltips go
        /// through CustomTooltip. Both callers use the default isOffline, so the relative js/
        /// script paths are embedded.
        /// </summary>
        private string WrapReportData(string reportData, bool isOffline = true)
        {
            var appendix = GetHighchartsScripts(isOffline);

            return "<html>\n" +
                   "                      <body>\n\n" +
                   "                          " + appendix + "\n\n" +
                   "                          <div id='container', style='height: 100%; min-height: 100%;'></div>\n\n" +
                   "                          <script type='text/javascript'>\n" +
                   "                              var data = " + reportData + ";\n" +
                   "                              if (data.chart) {\n" +
                   "                                  data.chart.width = null;\n" +
                   "                                  data.chart.height = null;\n" +
                   "                                  data.chart.minPadding = 0;\n" +
                   "                                  data.chart.maxPadding = 0;\n" +
                   "                              }\n" +
                   "                              if (!data.legend) {\n" +
                   "                                  data.legend = {};\n" +
                   "                              }\n" +
                   "                              data.legend.itemStyle = '{\"word-wrap\":\"break-word\"}';\n" +
                   "                              if (data.legend.layout === 'vertical') { \n" +
                   "                                  if (data.legend.align != 'center') {\n" +
                   "                                      data.legend.width = '33%';\n" +
                   "                                  } else {\n" +
                   "                                      var symbolSize = 16;\n" +
                   "                                      var itemMargin = 8;\n" +
                   "                                      data.legend.symbolHeight = symbolSize;\n" +
                   "                                      data.legend.symbolWidth = symbolSize;\n" +
                   "                                      data.legend.symbolRadius = symbolSize / 2;\n" +
                   "                                      data.legend.itemMarginTop = itemMargin;\n" +
                   "                                      data.legend.itemMarginBottom = itemMargin;\n" +
                   "                                      data.legend.maxHeight = 6 * symbolSize + 4 * itemMargin;\n" +
                   "                                  }\n" +
                   "                              }\n" +
                   "                              data.tooltip = CustomTooltip.build(data.tooltip);\n\n" +
                   "                              var labelsAreInside = data.chart && data.chart.type == 'pie' && data.plotOptions && data.plotOptions.pie && data.plotOptions.pie.dataLabels && data.plotOptions.pie.dataLabels.inside;\n" +
                   "                              if (labelsAreInside && data.chart.events && !data.chart.events.load) {\n" +
                   "                                  data.plotOptions.pie.dataLabels.distance = '-48%';\n" +
                   "                              }\n\n" +
                   "                              var chart = Highcharts.chart('container', data);\n" +
                   "                              if (chart) {\n" +
                   "                                  CustomTooltip.fixTooltip(chart.tooltip);\n" +
                   "                              }\n" +
                   "                          </script>\n\n" +
                   "                      </body>\n" +
                   "                  </html>";
        }

        /// <summary>
        /// Online mode references the libraries at absolute web addresses, while offline mode uses
        /// relative js/ paths. Both lists end with js/tooltip.js.
        /// </summary>
        private string GetHighchartsScripts(bool isOffline)
        {
            if (isOffline == false)
            {
                return "\n" +
                       "                    <script src='https://code.highcharts.com/highcharts.js'></script>\n" +
                       "                    <script src='https://code.highcharts.com/highcharts-more.js'></script>\n" +
                       "                    <script src='https://code.highcharts.com/modules/solid-gauge.js'></script>\n" +
                       "                    <script src='https://code.highcharts.com/modules/exporting.js'></script>\n" +
                       "                    <script src='https://code.highcharts.com/modules/export-data.js'></script>\n" +
                       "                    <script src='https://code.highcharts.com/modules/accessibility.js'></script>\n" +
                       "                    <script src='js/tooltip.js'></script>";
            }

            return "\n" +
                   "                    <script src='js/highcharts.js'></script>\n" +
                   "                    <script src='js/highcharts-more.js'></script>\n" +
                   "                    <script src='js/solid-gauge.js'></script>\n" +
                   "                    <script src='js/exporting.js'></script>\n" +
                   "                    <script src='js/export-data.js'></script>\n" +
                   "                    <script src='js/accessibility.js'></script>\n" +
                   "                    <script src='js/tooltip.js'></script>";
        }

        /// <summary>
        /// Keeps the first title seen across calls: a token's title is deserialized only while none
        /// is held yet. Each chart's title is then overwritten in place with a string holding the
        /// JSON of an empty CoReportAppearance, so the shared title travels on the entity instead.
        /// A null chart returns the title unchanged.
        /// </summary>
        private CoReportAppearance GetAndEraseTitle(JToken chartObject, CoReportAppearance title)
        {
            var titleToken = chartObject?.SelectToken("title");
            if (titleToken != null)
            {
                if (title == null)
                {
                    title = JsonConvert.DeserializeObject<CoReportAppearance>(titleToken.ToString());
                }

                var emptyTitle = JsonConvert.SerializeObject(new CoReportAppearance());
                chartObject["title"] = emptyTitle;
            }

            return title;
        }

        /// <summary>
        /// Percent-decodes the query, so "name%3Da%20b" becomes "name=a b". If decoding throws, the
        /// error is logged and the raw query is returned.
        /// </summary>
        private string Unescape(string query)
        {
            try
            {
                return Uri.UnescapeDataString(query);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                return query;
            }
        }

        /// <summary>
        /// Resolves group 2 to an object and group 4 to one of that object's views by exact Alias
        /// match. OpenView is called with the ids and the decoded query only when both exist.
        /// </summary>
        private void TryOpenView(Match result, string query)
        {
            var customObject = _objectController.GetCustomObjectBy(result.Groups[2].Value);

            if (customObject is null)
            {
                Logger.Debug("The model '" + result.Groups[2].Value + "' from link is absent");
                ShowErrorMessage?.Invoke(string.Format(_l10NProvider.GetStringFor("model_link_absent", "The model '{0}' from link is absent"), result.Groups[2].Value));
                return;
            }

            var customView = _viewController.GetEntriesBy(customObject.Id).FirstOrDefault(x => Equals(x.Alias, result.Groups[4].Value));

            if (customView is null)
            {
                Logger.Debug("The grid view '" + result.Groups[4].Value + "' from link is absent");
                ShowErrorMessage?.Invoke(string.Format(_l10NProvider.GetStringFor("grid_view_link_absent", "The grid view '{0}' from link is absent"), result.Groups[4].Value));
                return;
            }

            OpenView?.Invoke(customObject.Id, customView.Id, Unescape(query));
        }

        /// <summary>
        /// Group 4 is converted with ToNumeric(0), and GetInstanceBy must return an instance before
        /// OpenForm is called. Each failure is logged and shown instead of opening anything.
        /// </summary>
        private void TryOpenForm(Match result)
        {
            var customObject = _objectController.GetCustomObjectBy(result.Groups[2].Value);

            if (customObject is null)
            {
                Logger.Debug("The model '" + result.Groups[2].Value + "' from link is absent");
                ShowErrorMessage?.Invoke(string.Format(_l10NProvider.GetStringFor("model_link_absent", "The model '{0}' from link is absent"), result.Groups[2].Value));
                return;
            }

            var instanceId = result.Groups[4].Value.ToNumeric(0);
            var instance = _instanceController.GetInstanceBy(customObject.Id, instanceId);

            if (instance is null)
            {
                Logger.Error("RedirectTo(" + result.Groups[0].Value + ") error: instance is null");
                ShowErrorMessage?.Invoke("RedirectTo(" + result.Groups[0].Value + ") error: instance is null");
                return;
            }

            OpenForm?.Invoke(customObject.Id, instanceId);
        }
    }
}
