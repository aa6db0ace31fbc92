using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Implementations.Presenters.EventSchedulerFE.Standard.Beans;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters.Beans;

namespace Zenralix.Implementations.Presenters.EventSchedulerFE.Standard {
    /// <summary>
    /// The report form of one of today's events: its fields, or those of a folder of it, as rows.
    /// A touch on a row goes to the enter-value operation, which changes the field; the rows are
    /// then shown again.
    /// </summary>
    public class EventSchedulerFEPresenter : IEventSchedulerFEPresenter {

        private readonly IEventController _eventController;
        private readonly IEventSchedulerFEPresenterData _presenterData;
        private readonly IEventSchedulerFEEnterValueOperation _enterValueOperation;
        private readonly IL10NProvider _l10NProvider;

        public EventSchedulerFEPresenter(
            IEventController eventController,
            IEventSchedulerFEPresenterData presenterData,
            IEventSchedulerFEEnterValueOperation enterValueOperation,
            IL10NProvider l10NProvider) {
            _eventController = eventController;
            _presenterData = presenterData;
            _enterValueOperation = enterValueOperation;
            _l10NProvider = l10NProvider;

            // The operation owns the enter-value logic, so it calls back in here to redraw the
            // rows and to raise alerts. Alert may still be unset when those callbacks fire, which
            // is why every call uses ?.Invoke.
            _enterValueOperation.UpdateEventFieldsTable = UpdateEventFieldsTable;
            _enterValueOperation.ShowCompleteEventAlert = () =>
                Alert?.Invoke(_l10NProvider.GetStringFor("event_report_sent", "The report of this event has been sent"));
            _enterValueOperation.UnknownRowType = () =>
                Alert?.Invoke(_l10NProvider.GetStringFor("unknown_field_type", "This field can't be filled in here"));
            // Whenever the data object reports a content change, the rows are rebuilt from
            // CurrentContent.
            _presenterData.ChangeCurrentContentEvent += (_, _) => UpdateEventFieldsTable();
        }

        public Action<string> SetTitle { get; set; }
        public Action<string> Alert { get; set; }
        public Action<IList<IEventSchedulerFETableItem>> ShowFields { get; set; }
        /// <summary>
        /// This is write-only and goes straight to the operation, which is the side that opens
        /// folders.
        /// </summary>
        public Action<int, string> OpenFolder { set => _enterValueOperation.OpenFolder = value; }
        public Action<string> StartLoading { get; set; }
        public Action StopLoading { get; set; }
        public Action<FlexMedia> OpenCameraWithCurSource { set => _enterValueOperation.OpenCameraWithCurSource = value; }
        /// <summary>
        /// This returns whatever delegate the operation holds at the moment it is read, not a copy
        /// taken at construction.
        /// </summary>
        public Action<byte[]> CameraImageReady => _enterValueOperation.CameraImageReady;
        public Action<int, string> AddVideoToField => _enterValueOperation.AddVideoToField;

        /// <summary>
        /// An empty folder id opens the event's own fields; otherwise the folder with that id, at
        /// any depth.
        /// </summary>
        public void PrepareEventFieldsViewData(int eventId, string folderId) {
            // Only today's events are searched. An unknown id alerts and leaves the current event,
            // title and content as they were.
            var eventEntry = _eventController.GetEventsToday().FirstOrDefault(e => e.Id == eventId);
            if (eventEntry == null) {
                Alert?.Invoke(_l10NProvider.GetStringFor("event_not_found", "The event is not in today's schedule"));
                return;
            }

            // A folder id that matches nothing falls back to the event's own fields and name, as
            // an empty id does.
            var folder = string.IsNullOrEmpty(folderId) ? null : FindFolder(eventEntry.Content, folderId);
            // CurrentContent is assigned last, so anything reacting to it already sees the new
            // event and title.
            _presenterData.CurrentEvent = eventEntry;
            _presenterData.CurrentContentTitle = folder?.Name ?? eventEntry.Name;
            SetTitle?.Invoke(_presenterData.CurrentContentTitle);
            _presenterData.CurrentContent = folder?.Content ?? eventEntry.Content;
        }

        public void UpdateEventFieldsTable() {
            // The indexed Select passes each field's position in CurrentContent, and MakeRow
            // stores it as the row's Tag.
            ShowFields?.Invoke(_presenterData.CurrentContent.Select(MakeRow).Cast<IEventSchedulerFETableItem>().ToList());
        }

        /// <summary>
        /// A folder's value reads filled/count, e.g. "3/5". Media fields and empty values show an
        /// empty string.
        /// </summary>
        private EventSchedulerFETableItem MakeRow(FlexBase flex, int row) {
            var type = flex.GetFlexType();
            return new EventSchedulerFETableItem(flex.Name) {
                Value = flex switch {
                    FlexFolder folder => $"{folder.FieldFilled}/{folder.FieldCount}",
                    FlexMedia => string.Empty,
                    FlexValue value when !flex.IsEmpty() => value.ToString(),
                    _ => string.Empty
                },
                IsFieldFilled = !flex.IsEmpty(),
                IsFolder = type == FlexType.Set,
                IsPhotoFilled = type == FlexType.Media && !flex.IsEmpty(),
                IsMandatory = flex.Mandatory,
                ShowAttachButtons = type == FlexType.Media,
                IsAttachVideo = flex.IsHasVideoAttr,
                Tag = row,
                ItemType = ToItemType(type),
                ActionOnField = _enterValueOperation.OnRowTouched,
                Options = flex is FlexEnum flexEnum
                    ? EventSchedulerFEEnterValueOperation.Leaves(flexEnum.Options).Select(o => o.Value).ToList()
                    : null
            };
        }

        /// <summary>
        /// Any FlexType not listed maps to Unknown.
        /// </summary>
        private static EventSchedulerFETableItemType ToItemType(FlexType type) {
            return type switch {
                FlexType.Check => EventSchedulerFETableItemType.Check,
                FlexType.Text => EventSchedulerFETableItemType.Text,
                FlexType.Numeric => EventSchedulerFETableItemType.Numeric,
                FlexType.Date => EventSchedulerFETableItemType.Date,
                FlexType.Time => EventSchedulerFETableItemType.Time,
                FlexType.Enum => EventSchedulerFETableItemType.Enum,
                FlexType.Media => EventSchedulerFETableItemType.Media,
                FlexType.Set => EventSchedulerFETableItemType.Set,
                FlexType.Inventory => EventSchedulerFETableItemType.Inventory,
                _ => EventSchedulerFETableItemType.Unknown
            };
        }

        /// <summary>
        /// The search is depth-first: a folder's subfolders are searched before its next sibling,
        /// and the first match wins. Null content counts as empty.
        /// </summary>
        private static FlexFolder FindFolder(IEnumerable<FlexBase> content, string folderId) {
            foreach (var folder in (content ?? Enumerable.Empty<FlexBase>()).OfType<FlexFolder>()) {
                if (folder.Id == folderId) {
                    return folder;
                }

                var inner = FindFolder(folder.Content, folderId);
                if (inner != null) {
                    return inner;
                }
            }

            return null;
        }
    }
}
