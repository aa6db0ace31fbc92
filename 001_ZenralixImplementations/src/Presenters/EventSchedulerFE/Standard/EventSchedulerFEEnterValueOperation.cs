using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;

namespace Zenralix.Implementations.Presenters.EventSchedulerFE.Standard {
    /// <summary>
    /// What a touch on a row of the report form does: a folder opens, a photo field opens the
    /// camera, any other field takes the value given with the touch. Every change marks the event
    /// as being filled and stores its answers. The report of a sent event can't be changed.
    /// </summary>
    public class EventSchedulerFEEnterValueOperation : IEventSchedulerFEEnterValueOperation {

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<EventSchedulerFEEnterValueOperation>();

        private readonly IEventSchedulerFEPresenterData _presenterData;

        private readonly IEventModel _eventModel;

        /// <summary>
        /// The photo field the camera was opened for.
        /// </summary>
        private FlexMedia _currentMedia;

        public EventSchedulerFEEnterValueOperation(IEventSchedulerFEPresenterData presenterData, IEventModel eventModel) {
            _presenterData = presenterData;
            _eventModel = eventModel;
            CameraImageReady = OnCameraImageReady;
            AddVideoToField = OnAddVideoToField;
        }

        public Action<int, string> OpenFolder { get; set; }
        public Action<FlexMedia> OpenCameraWithCurSource { get; set; }
        public Action<int, string> AddVideoToField { get; set; }
        public Action<byte[]> CameraImageReady { get; set; }
        public Action UpdateEventFieldsTable { get; set; }
        public Action UnknownRowType { get; set; }
        public Action ShowCompleteEventAlert { get; set; }

        /// <summary>
        /// The value is what the row's editor gives: a bool for a check (none toggles it), a
        /// DateTime or text for a date or time, the option's index, id or text for a choice, text
        /// for the rest. OpenFolder gets the event id and the folder id.
        /// </summary>
        public void OnRowTouched(int row, object value) {
            var eventEntry = _presenterData.CurrentEvent;
            if (eventEntry == null || row < 0 || row >= _presenterData.CurrentContent.Count) {
                return;
            }

            if (eventEntry.Closed || eventEntry.State is Event.States.Sending or Event.States.Sent) {
                ShowCompleteEventAlert?.Invoke();
                return;
            }

            var flex = _presenterData.CurrentContent[row];
            switch (flex) {
                case FlexFolder folder:
                    OpenFolder?.Invoke(eventEntry.Id, folder.Id);
                    return;
                case FlexMedia media:
                    _currentMedia = media;
                    OpenCameraWithCurSource?.Invoke(media);
                    return;
                case FlexCheck check:
                    check.Value = value as bool? ?? !(check.Value as bool? ?? false);
                    break;
                case FlexEnum flexEnum:
                    SetOption(flexEnum, value);
                    break;
                case FlexDate date when value is DateTime dateTime:
                    date.Value = dateTime.Date;
                    break;
                case FlexTime time when value is DateTime dateTime:
                    time.Value = dateTime;
                    break;
                case FlexText or FlexNumeric or FlexDate or FlexTime:
                    try {
                        ((FlexValue)flex).SetValueFromString(value?.ToString());
                    } catch (FormatException e) {
                        Logger.Debug($"OnRowTouched: {e.Message}");
                        return;
                    }
                    break;
                default:
                    UnknownRowType?.Invoke();
                    return;
            }

            Save(eventEntry);
        }

        /// <summary>
        /// The picture goes into the field opened last, as base64 text.
        /// </summary>
        private void OnCameraImageReady(byte[] image) {
            if (_currentMedia == null || image == null || _presenterData.CurrentEvent == null) {
                return;
            }

            _currentMedia.Data = image;
            _currentMedia.Value = Convert.ToBase64String(image);
            Save(_presenterData.CurrentEvent);
        }

        private void OnAddVideoToField(int row, string path) {
            if (_presenterData.CurrentEvent == null || row < 0 || row >= _presenterData.CurrentContent.Count ||
                _presenterData.CurrentContent[row] is not FlexMedia media) {
                return;
            }

            media.Value = path;
            Save(_presenterData.CurrentEvent);
        }

        private static void SetOption(FlexEnum flexEnum, object value) {
            var leaves = Leaves(flexEnum.Options).ToList();
            var chosen = value is int index && index >= 0 && index < leaves.Count
                ? leaves[index]
                : leaves.FirstOrDefault(o => o.Id == value?.ToString()) ?? leaves.FirstOrDefault(o => o.Value == value?.ToString());
            if (chosen != null) {
                flexEnum.Value = chosen;
            }
        }

        /// <summary>
        /// The options that can be chosen (those without sub-options), in order.
        /// </summary>
        internal static IEnumerable<VariantItemValue> Leaves(IEnumerable<VariantItemValue> options) {
            return (options ?? Enumerable.Empty<VariantItemValue>())
                .SelectMany(o => o.Body == null || o.Body.Count == 0 ? new[] { o } : Leaves(o.Body));
        }

        private void Save(Event eventEntry) {
            eventEntry.StartEdit = true;
            _eventModel.SaveEvent(eventEntry.Id);
            UpdateEventFieldsTable?.Invoke();
        }
    }
}
