/*
 * Edits field values in the cells of a grid-view row after a tap. The action depends on the field
 * type: the value is written directly, toggled, or chosen in a dialog that the view supplies
 * through the delegate properties. OnFieldTap saves the row's instance id, object id and tapped
 * field in instance state. The dialog callbacks later read that state, write the chosen value back
 * into the tapped field and raise FieldValueChangeEvent with its id. The reference, related-items
 * and journal paths call their dialog or callback work from Task.Factory background tasks.
 * ValidateFieldValue works apart from that state: it checks string, integer and float input
 * against the field definition's limits.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Users.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using System;
using System.Threading.Tasks;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard
{
    /// <summary>
    /// Holds one tapped-field context at a time, so a dialog callback applies its result to
    /// whichever field OnFieldTap saved most recently.
    /// </summary>
    public class CustomViewEnterValueOperationStandard : ICustomViewEnterValueOperation
    {
        #region Private variables

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomViewEnterValueOperationStandard>();

        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomFieldController _fieldController;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IUserController _userController;
        private readonly IUserProfileController _userProfileController;
        private readonly ICustomFieldAuditController _customFieldAuditController;
        private readonly IL10NProvider _l10NProvider;
        private readonly IEnterValueValidator _enterValueValidator;

        /// <summary>
        /// Passed to the reference callback when the picker reports a negative id, so the reference
        /// field is cleared to empty visible and stored values.
        /// </summary>
        private readonly FormItemValue EmptyReferenceItemValue = new FormItemValue(string.Empty, string.Empty);

        #endregion

        #region Public variables

        /// <summary>
        /// Raised with the id of the field whose Value and VisibleValue were just replaced;
        /// subscribers read the new value from the field itself.
        /// </summary>
        public event System.EventHandler<IntEventArgs> FieldValueChangeEvent;

        /// <summary>
        /// Defaults to a stub so the class can call these without a null check before the view
        /// assigns its own handlers.
        /// </summary>
        public System.Action<string> ShowWarning { get; set; } = ActionStub.NullAction;
        public System.Action<string> ShowSpinner { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Each dialog delegate defaults to a lambda that only logs an error, so a tap on a field
        /// whose dialog was never wired does nothing visible.
        /// </summary>
        public System.Action<System.Action<string>, string, string, bool> ShowDateTimePickerDialog { get; set; }
            = (okAction, title, currentValue, isOnlyDate) =>
            {
                Logger.Error("Empty ShowDateTimePickerDialog action");
            };

        public System.Action<System.Action<OptionItem>, string, IList<OptionItem>, string> ShowOptionsDialog { get; set; }
            = (okAction, title, optionItems, currentItem) =>
            {
                Logger.Error("Empty ShowOptionsDialog action");
            };

        public System.Action<System.Action<IList<OptionItem>>, string, IList<OptionItem>, IList<OptionItem>> ShowMultiselectOptionsDialog { get; set; }
            = (okAction, title, optionItems, currentItems) =>
            {
                Logger.Error("Empty ShowMultiselectOptionsDialog action");
            };

        public System.Action<System.Action<int>, int, int, int> ShowReferenceGridViewDialog { get; set; }
            = (onItemSelectedAction, coId, ciId, fieldId) =>
            {
                Logger.Error("Empty ShowReferenceGridViewDialog action");
            };

        /// <summary>
        /// Receives the current record, the referenced object and field, a read-only flag, the
        /// preselected instance ids and a callback that returns the new id list.
        /// </summary>
        public System.Action<FormParams, RelatedItemParams, bool, IList<int>, System.Action<IList<int>, int>> ShowRtlDialog { get; set; }
            = (formData, relatedData, isReadOnly, selectedItems, onItemsSelectedAction) =>
            {
                Logger.Error("Empty ShowRtlDialog action");
            };

        public System.Action<System.Action<string>, string, string, IList<JournalItem>> ShowJournalDialog { get; set; }
            = (okAction, fieldName, fieldValue, journalItems) =>
            {
                Logger.Error("Empty ShowJournalDialog action");
            };

        /// <summary>
        /// Set by OnFieldTap and read by every dialog callback and background task; a second tap
        /// before a dialog closes redirects the pending result to the new field.
        /// </summary>
        private int _currentCiId;
        private int _currentCoId;
        private GridViewField _touchedField;

        #endregion

        #region Constructor

        public CustomViewEnterValueOperationStandard(
            ICustomInstanceController instanceController,
            ICustomFieldController fieldController,
            IRemoteSettingsController remoteSettingsController,
            IUserController userController,
            IUserProfileController userProfileController,
            ICustomFieldAuditController customFieldAuditController,
            IL10NProvider l10NProvider,
            IEnterValueValidator enterValueValidator
        )
        {
            _instanceController = instanceController;
            _fieldController = fieldController;
            _remoteSettingsController = remoteSettingsController;
            _userController = userController;
            _userProfileController = userProfileController;
            _customFieldAuditController = customFieldAuditController;
            _l10NProvider = l10NProvider;
            _enterValueValidator = enterValueValidator;
        }

        #endregion

        #region Public interfaces

        /// <summary>
        /// Does nothing when row is null; otherwise it saves the tap context first, because each
        /// later branch and callback reads it from the fields.
        /// </summary>
        public void OnFieldTap(GridViewRow row, int fieldId, string value)
        {
            if (row == null)
            {
                return;
            }

            _currentCiId = row.InstanceId;
            _currentCoId = row.ObjectId;
            // Takes the first field with a matching id; when none matches, _touchedField is null
            // and the guard below rejects the tap.
            _touchedField = row.Fields.FirstOrDefault(x => x.FieldId == fieldId);

            var fieldType = _touchedField?.FieldType ?? CustomFieldType.Undefined;

            // Because && binds tighter than ||, the tap is rejected when the field is missing, or
            // when it is not editable and is not Rtl. A non-editable Rtl field passes and opens
            // its dialog read-only.
            if (_touchedField == null || _touchedField.IsEditable == false && !fieldType.Equals(CustomFieldType.Rtl))
            {
                ShowWarning(_l10NProvider.GetStringFor("cant_update_field", "You can’t update this field"));

                if (_touchedField == null)
                {
                    Logger.Debug("Try update null field");
                }
                else
                {
                    Logger.Debug($"Try update '{_touchedField.FieldName}' field " +
                                 $"with type '{fieldType.GetDescription()}', is editable '{_touchedField.IsEditable}'");
                }

                return;
            }

            switch (fieldType)
            {
                // Autonumber fields are refused even when marked editable.
                case CustomFieldType.Autonumber:
                    ShowWarning(_l10NProvider.GetStringFor("cant_update_field", "You can’t update this field"));
                    Logger.Debug("Try update Autonumber field");
                    break;
                case CustomFieldType.String:
                case CustomFieldType.Integer:
                case CustomFieldType.Float:
                    // The view passes in the edited text. The field and the event change only when
                    // the text differs from both the visible and the stored value.
                    if (_touchedField.VisibleValue != value && _touchedField.Value != value)
                    {
                        _touchedField.VisibleValue = value;
                        _touchedField.Value = value;
                        RaiseFieldValueChangeEvent(_touchedField.FieldId);
                    }
                    break;
                case CustomFieldType.Boolean:
                    // Flips the value: an empty or "true" value becomes visible "No" and stored
                    // "false", and any other value such as "false" becomes "Yes" and "true".
                    _touchedField.VisibleValue = string.IsNullOrEmpty(_touchedField.Value) || _touchedField.Value.Equals("true") ? "No" : "Yes";
                    _touchedField.Value = _touchedField.VisibleValue.Equals("No") ? "false" : "true";
                    RaiseFieldValueChangeEvent(_touchedField.FieldId);
                    break;
                case CustomFieldType.Options:
                    // Only options marked visible are offered; the multiselect dialog also gets
                    // the currently selected items rebuilt from the stored value.
                    if (_touchedField.Multiselect)
                    {
                        ShowMultiselectOptionsDialog?.Invoke(OnMultiselectOptionsOk, _touchedField.FieldName,
                                                             _touchedField.Options.Where(x => x.IsVisible).ToList(),
                                                             GetSelectedOptionsItems());
                    }
                    else
                    {
                        ShowOptionsDialog(OnOptionsOk, _touchedField.FieldName,
                                          _touchedField.Options.Where(x => x.IsVisible).ToList(), _touchedField.Value);
                    }
                    break;
                case CustomFieldType.DateTime:
                    ShowDateTimePickerDialog(OnDateTimeOk, _touchedField.FieldName, _touchedField.Value, _touchedField.IsOnlyDate);
                    break;
                case CustomFieldType.Reference:
                    // A reference field can depend on other fields in the same row. If any of
                    // those is present and empty, a warning names it and no picker opens.
                    // Dependency ids not found in the row are skipped.
                    foreach (var id in _touchedField.DependentFrom)
                    {
                        var field = row.Fields.FirstOrDefault(x => x.FieldId == id);

                        if (field != null && string.IsNullOrEmpty(field.Value))
                        {
                            ShowWarning(_l10NProvider.GetStringFor("cant_update_field", "You can’t update this field") + " " +
                                        string.Format(_l10NProvider.GetStringFor("please_complete_first", "Please complete '{0}' first."), field.FieldName));

                            return;
                        }
                    }

                    ShowReferenceGridView();
                    break;
                case CustomFieldType.Rtl:
                    // The dialog gets the current record, and the referenced object's id with this
                    // field's id and name; -1 and empty are used when the field is absent.
                    FormParams formData = new FormParams()
                    {
                        CiId = _currentCiId, CoId = _currentCoId
                    };
                    RelatedItemParams relatedData = new RelatedItemParams()
                    {
                        CoId = _touchedField?.RefCoId ?? -1, FieldId = _touchedField?.FieldId ?? -1, FieldName = _touchedField?.FieldName ?? string.Empty
                    };

                    // The read-only flag is the inverse of IsEditable. The preselected ids are
                    // parsed from the stored comma-separated value, so a non-numeric part makes
                    // int.Parse throw.
                    ShowRtlDialog(formData, relatedData, !(_touchedField?.IsEditable ?? false), CurrentRtlValue(), OnRtlSelected);
                    break;
                case CustomFieldType.Journal:
                    ShowJournalMessages();
                    break;
                case CustomFieldType.File:
                    // File fields cannot be edited in this view; unlisted types, including
                    // Undefined, get the unknown-type warning.
                    ShowWarning(_l10NProvider.GetStringFor("not_supported_on_view", "Not supported on view"));
                    break;
                default:
                    ShowWarning(_l10NProvider.GetStringFor("unknown_field_type", "Unknown field type"));
                    break;
            }
        }

        /// <summary>
        /// Looks the definition up by object and field id, not from tap state. It returns false
        /// without a warning when no definition exists. Types other than string, integer and float
        /// always pass.
        /// </summary>
        public bool ValidateFieldValue(int coId, int fieldId, string value)
        {
            var field = _fieldController.GetModel().GetCustomFieldBy(coId, fieldId);

            if (field == null)
            {
                return false;
            }

            Tuple<bool, string> result;

            switch (field.FieldType)
            {
                case CustomFieldType.String:
                    result = _enterValueValidator.CheckTextValue(value, field.GetMaxLength());

                    break;
                case CustomFieldType.Integer:
                    // A missing or unexpected SubType falls back to Integer here and to Double for
                    // floats, through the pattern checks further down.
                    result = _enterValueValidator.CheckIntegerValue(value, field.GetMinValue(),
                                                                    field.GetMaxValue(), GetIntSubtype((field as ICustomFieldInteger)?.SubType));

                    break;
                case CustomFieldType.Float:
                    result = _enterValueValidator.CheckFloatValue(value, field.GetMinValue(),
                                                                  field.GetMaxValue(), GetFloatSubtype((field as ICustomFieldFloat)?.SubType));

                    break;
                default:
                    result = Tuple.Create(true, string.Empty);
                    break;
            }

            // Item1 is the validity flag and Item2 the message shown when it is false.
            if (!result.Item1)
            {
                ShowWarning(result.Item2);
            }

            return result.Item1;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The guard drops a result that arrives after the tapped field was replaced by a
        /// non-DateTime field.
        /// </summary>
        private void OnDateTimeOk(string result)
        {
            if (_touchedField == null || _touchedField.FieldType != CustomFieldType.DateTime)
            {
                Logger.Error("OnDateTimeOk error");
                return;
            }

            // An empty result clears both values, so the picker can also empty the field.
            if (string.IsNullOrEmpty(result))
            {
                _touchedField.VisibleValue = string.Empty;
                _touchedField.Value = string.Empty;
            }
            else
            {
                var dateTime = result.ToDateTime();

                // The visible text uses en-GB formatting, either date-only "yyyy-MM-dd" or with
                // "HH:mm" added. The stored value is also reduced to "yyyy-MM-dd" for date-only
                // fields; otherwise the raw picker string is kept unchanged.
                _touchedField.VisibleValue = _touchedField.IsOnlyDate ? dateTime.ToString("yyyy-MM-dd", CultureInfo.GetCultureInfo("en-GB")) : dateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));
                _touchedField.Value = _touchedField.IsOnlyDate ? dateTime.ToString("yyyy-MM-dd", CultureInfo.GetCultureInfo("en-GB")) : result;
            }

            Logger.Debug($"Set {_touchedField.Value} to {_touchedField.FieldName} field");

            RaiseFieldValueChangeEvent(_touchedField.FieldId);
        }

        /// <summary>
        /// The stored value joins option values and the visible text joins option names, both with
        /// ", ". GetSelectedOptionsItems splits the stored form back into items when the dialog
        /// reopens.
        /// </summary>
        private void OnMultiselectOptionsOk(IList<OptionItem> optionItems)
        {
            try
            {
                // Виклик методу Join на рядку
                var values = string.Join(", ", optionItems.Select(x => x.Value).ToArray());

                // This reads _touchedField before any null check, so a missing field throws into
                // the catch below, which only logs.
                Logger.Trace("OnMultiselectOptionsOk(" + values + ") for " + _touchedField.FieldName);

                if (_touchedField.FieldType != CustomFieldType.Options)
                {
                    Logger.Error("OnMultiselectOptionsOk error");
                    return;
                }

                _touchedField.VisibleValue = string.Join(", ", optionItems.Select(x => x.Name).ToArray());
                _touchedField.Value = values;

                RaiseFieldValueChangeEvent(_touchedField.FieldId);
            }
            catch (Exception ex)
            {
                Logger.Error("OnOptionsOk throw " + ex.Message + " " + ex.StackTrace, ex);
            }
        }

        private void OnOptionsOk(OptionItem optionItem)
        {
            try
            {
                Logger.Trace("OnOptionsOk(" + optionItem?.Value + ") for " + _touchedField.FieldName);

                // An option with a Body is a group. Picking it reopens the dialog, titled with the
                // group name and listing its visible children, and this repeats until a leaf
                // option is chosen.
                if (optionItem?.Body != null)
                {
                    ShowOptionsDialog(OnOptionsOk, optionItem.Name, optionItem.Body.Where(x => x.IsVisible).ToList(), _touchedField.Value);
                    return;
                }

                if (_touchedField.FieldType != CustomFieldType.Options)
                {
                    Logger.Error("OnOptionsOk error");
                    return;
                }

                // A null option leaves both values null through the null-conditional access.
                _touchedField.VisibleValue = optionItem?.Name;
                _touchedField.Value = optionItem?.Value;

                RaiseFieldValueChangeEvent(_touchedField.FieldId);
            }
            catch (Exception ex)
            {
                Logger.Error("OnOptionsOk throw " + ex.Message + " " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Negative ids mean the selection was cleared. Otherwise the instance is read from local
        /// storage under the field's referenced object id, and if it is absent the field is left
        /// unchanged with no event.
        /// </summary>
        private void OnReferenceSelected(int ciId)
        {
            if (ciId < 0)
            {
                OnReferenceSelected(EmptyReferenceItemValue);
                return;
            }

            var instance = _instanceController.GetInstanceBy(_touchedField.RefCoId, ciId);

            if (instance == null)
            {
                return;
            }

            // The first dynamic parameter's value serves as the fallback label when the display
            // format gives nothing. The stored value is the instance id as text.
            var firstParam = instance.DynamicParams.Count > 0 ? instance.DynamicParams?.FirstOrDefault()?.Value : string.Empty;
            var visualValue = RefVisualValueInDisplayFormat(instance, firstParam);

            var formItemValue = new FormItemValue(visualValue, $"{instance.Id}");

            OnReferenceSelected(formItemValue);
        }

        /// <summary>
        /// Runs in a background task because building labels can sync missing instances. Errors are
        /// logged and shown as a warning instead of being thrown.
        /// </summary>
        private void OnRtlSelected(IList<int> ciIds, int fieldId)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var visualValue = ciIds.Count == 0 ? string.Empty : BuildRtlVisualValue(ciIds);
                    _touchedField.VisibleValue = visualValue;

                    // Ids are stored comma-joined without spaces, for example [4, 9] becomes
                    // "4,9", which is the form CurrentRtlValue parses back.
                    var values = ciIds.Count == 0 ? string.Empty : string.Join(",", ciIds.ToArray());
                    _touchedField.Value = values;

                    RaiseFieldValueChangeEvent(_touchedField.FieldId);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    ShowWarning?.Invoke(ex.Message);
                }
            });
        }

        #endregion

        #region One line functions

        private void RaiseFieldValueChangeEvent(int fieldId) =>
            FieldValueChangeEvent?.Invoke(this, new IntEventArgs(fieldId));

        /// <summary>
        /// Falls back to 15 records per packet when remote settings give no value.
        /// </summary>
        private int GetRecordsLimit() =>
            _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

        private static CustomFieldIntegerType GetIntSubtype(object subtypeObj) =>
            subtypeObj is CustomFieldIntegerType type ? type : CustomFieldIntegerType.Integer;

        private static CustomFieldFloatType GetFloatSubtype(object subtypeObj) =>
            subtypeObj is CustomFieldFloatType type ? type : CustomFieldFloatType.Double;

        #endregion

        /// <summary>
        /// The picker is invoked from a background task. Its selection arrives through the int
        /// overload of OnReferenceSelected, which resolves the instance.
        /// </summary>
        private void ShowReferenceGridView()
        {
            Task.Factory.StartNew(() =>
            {
                ShowReferenceGridViewDialog(OnReferenceSelected, _currentCoId, _currentCiId, _touchedField.FieldId);
            });
        }

        /// <summary>
        /// Three outcomes are possible. Without referenced field definitions or a display format,
        /// the fallback is returned. A format containing both "{{" and "}}" is treated as a
        /// template. Any other format is taken as the alias of a single field.
        /// </summary>
        private string RefVisualValueInDisplayFormat(CustomInstance instance, string visualValue)
        {
            var fields = _fieldController.GetCustomFields(_touchedField.RefCoId);

            if (fields == null || fields.Count == 0 || string.IsNullOrEmpty(_touchedField.DisplayFormat))
            {
                return visualValue;
            }

            if (_touchedField.DisplayFormat.Contains("{{") && _touchedField.DisplayFormat.Contains("}}"))
            {
                return ConstructVisualValue(instance, fields, visualValue);
            }

            return GetVisualValueByAlias(instance, fields, visualValue);
        }

        private string ConstructVisualValue(CustomInstance instance, IList<ICustomField> fields, string visualValue)
        {
            var result = CustomFieldsHelper.RefVisualValueInDisplayFormat(fields, instance, _touchedField.DisplayFormat, _l10NProvider);

            // An empty result from the template helper gives way to the fallback label.
            return result.Length > 0 ? result : visualValue;
        }

        private string GetVisualValueByAlias(CustomInstance instance, IList<ICustomField> fields, string visualValue)
        {
            var field = fields.FirstOrDefault(x => x.Alias.Equals(_touchedField.DisplayFormat));

            if (field == null)
            {
                return visualValue;
            }

            // Returns null when the instance has no parameter for the aliased field; the callers
            // then store empty visible text.
            return instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id)?.Value;
        }

        private void OnReferenceSelected(FormItemValue formItemValue)
        {
            _touchedField.VisibleValue = formItemValue?.VisualValue ?? string.Empty;
            _touchedField.Value = formItemValue?.FieldValue ?? string.Empty;

            RaiseFieldValueChangeEvent(_touchedField.FieldId);
        }

        private IList<int> CurrentRtlValue()
        {
            if (!string.IsNullOrEmpty(_touchedField.Value))
            {
                return _touchedField.Value.Split(',').Select(int.Parse).ToList();
            }

            return new List<int>();
        }

        private string BuildRtlVisualValue(IList<int> ciIds)
        {
            var refCoId = _touchedField.RefCoId;
            var result = new List<string>();
            // The first pass collects the ids whose instances are not stored locally. Only those
            // are synced, behind a spinner, with the remote records limit, before labels are
            // built.
            var emptyItems = ciIds.Select(ciId => new
            {
                ciId,
                instance = _instanceController.GetInstanceBy(refCoId, ciId)
            }).Where(a => a.instance == null).Select(a => a.ciId).ToList();

            if (emptyItems.Count > 0)
            {
                ShowSpinner(_l10NProvider.GetStringFor("please_wait", "Please wait..."));
                _instanceController.SyncInstancesForSync(emptyItems, refCoId, GetRecordsLimit());
            }

            foreach (var ciId in ciIds)
            {
                var instance = _instanceController.GetInstanceBy(refCoId, ciId);
                // Every id gets an entry in the list. An instance that is still missing, or has no
                // parameters, shows its id. For example, ids [3, 7] with 7 unresolved produce
                // "<label of 3>, 7".
                var firstParam = instance?.DynamicParams?.Count > 0 ? instance.DynamicParams?.FirstOrDefault()?.Value : $"{ciId}";

                if (instance != null)
                {
                    firstParam = RefVisualValueInDisplayFormat(instance, firstParam);
                }
                result.Add(firstParam);
            }

            return result.Count > 0 ? string.Join(", ", result.ToArray()) : string.Empty;
        }

        private void ShowJournalMessages()
        {
            // The spinner is shown before the background load starts; this class never hides it.
            ShowSpinner(_l10NProvider.GetStringFor("loading", "Loading..."));

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var journalItems = MakeJournalItems();

                    ShowJournalDialog(OnJournalTextOk, _touchedField.FieldName, _touchedField.Value, journalItems);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    ShowWarning?.Invoke(ex.Message);
                }
            });
        }

        /// <summary>
        /// Builds the journal from two sources. Stored journal entries come first, marked as synced
        /// and sorted by date. Audit records are then appended only when they are newer than the
        /// current last item, and a final sort orders the whole list.
        /// </summary>
        private IList<JournalItem> MakeJournalItems()
        {
            var fieldId = _touchedField.FieldId;
            var dynamicParams = _instanceController.GetJournalFieldSync(_currentCoId, _currentCiId, fieldId);
            var journalItems = new List<JournalItem>();

            if (dynamicParams is {Count: > 0})
            {
                foreach (var item in dynamicParams)
                {
                    var journalItem = CreateJournalItem(item.User.Id, item.Text, item.Date, true);
                    journalItems.Add(journalItem);
                }
            }

            journalItems = SortAscending(journalItems);

            var audits = _customFieldAuditController.GetAudits(_currentCoId, _currentCiId, fieldId);

            foreach (var audit in audits)
            {
                // The bar moves as audits are appended. With a last journal date T5 and audits T3,
                // T6, T4 in that order, T3 is skipped, T6 is added and T4 is skipped because it is
                // older than T6.
                if (journalItems.Count == 0 || audit.Date.CompareTo(journalItems.Last().Date) > 0)
                {
                    // An audit counts as synced only when its status is None.
                    var journalItem = CreateJournalItem(audit.User.Id, audit.NewValue, audit.Date, audit.Status == AuditStatuses.None);
                    journalItems.Add(journalItem);
                }
            }

            journalItems = SortAscending(journalItems);

            return journalItems;
        }

        /// <summary>
        /// An unknown user gives empty name parts. IsCurrentUser compares the author with the
        /// signed-in profile's id.
        /// </summary>
        private JournalItem CreateJournalItem(int userId, string newValue, System.DateTime date, bool isSync)
        {
            var user = _userController.GetUserBy(userId);

            var journalItem = new JournalItem
            {
                Text = newValue,
                Date = date,
                Name = user?.Name ?? string.Empty,
                Surname = user?.Surname ?? string.Empty,
                Id = userId,
                IsCurrentUser = _userProfileController.UserProfile.Id == userId,
                IsSync = isSync
            };

            return journalItem;
        }

        private List<JournalItem> SortAscending(List<JournalItem> list)
        {
            if (list.Count > 0)
            {
                list.Sort((a, b) => System.DateTime.Compare(a.Date, b.Date));
            }

            return list;
        }

        /// <summary>
        /// The edited journal text replaces both the stored and the visible value.
        /// </summary>
        private void OnJournalTextOk(string editableText)
        {
            _touchedField.Value = editableText;
            _touchedField.VisibleValue = editableText;
            RaiseFieldValueChangeEvent(_touchedField.FieldId);
        }

        /// <summary>
        /// Maps each part of the stored value to the first option with that value and drops parts
        /// that match no option; an empty value yields an empty array.
        /// </summary>
        private IList<OptionItem> GetSelectedOptionsItems()
        {
            if (string.IsNullOrEmpty(_touchedField.Value))
            {
                return new OptionItem[] { };
            }

            return _touchedField.Value.ToStringArray().Select(x => _touchedField.Options.FirstOrDefault(y => y.Value == x)).Where(x => x != null).ToList();
        }
    }
}
