/*
 * Turns a touch on a custom-object form field into the matching editor dialog, then writes the
 * confirmed result back into the shared form item list. OnTouchedFormField records the touched
 * field id and item and picks a dialog by field type. The dialog delegates are assigned from
 * outside and later call one of the private OK handlers with the user's choice. Each handler looks
 * the item up again by the stored id and, in most cases, skips an unchanged value. It then asks
 * ExecuteOnChangeCallbacks for approval, sets FieldValue and FieldVisibleValue, and raises
 * FieldValueChangeEvent. Several handlers run on background tasks, and every new touch or
 * SetTextValueBy call overwrites the touched-field state they read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Users.Controllers;
using Zenralix.Interfaces.Components.Users.Models.Beans;
using Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard
{
    /// <summary>
    /// This class only chooses which assigned delegate to invoke and with which data. All dialogs,
    /// toasts and spinners are shown through those delegates.
    /// </summary>
    public class CustomObjectFormEnterValueOperation : ICustomObjectFormEnterValueOperation
    {
        /// <summary>
        /// Watermark geometry for the signature dialog. The font size is DefaultFontSize scaled by
        /// the remote em factor, the spacing is that size times DistanceMultiplier, and the angle
        /// is fixed at DefaultAngle.
        /// </summary>
        private const float DistanceMultiplier = 5;
        private const float DefaultAngle = 315;
        private const float DefaultFontSize = 20;
        /// <summary>
        /// Watermark text colour used when the remote watermark settings give no TextColor.
        /// </summary>
        private const string DefaultColorHex = "#E6E6E6";
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectFormEnterValueOperation>();

        /// <summary>
        /// Id and item of the field last touched. Every OK handler reads these when it runs, so a
        /// later touch or SetTextValueBy call retargets handlers still pending. _touchedField is
        /// null after a lookup miss.
        /// </summary>
        private int _fieldIdOfTouchField;
        private CustomObjectFormItem _touchedField;

        private readonly ICustomFieldController _customFieldController;
        private readonly ICustomFieldAuditController _customFieldAuditController;
        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomPermissionController _permissionController;
        private readonly Zenralix.Interfaces.Components.Custom.Forms.Controllers.ICustomFormController _formController;
        private readonly ICustomObjectFormPresenterData _formPresenterData;
        private readonly IL10NProvider _l10NProvider;
        private readonly IUserController _userController;
        private readonly IUserProfileController _userProfileController;
        private readonly IGeoJsonController _geoJsonController;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly ISettings _settings;
        private readonly IStorageManager _storageManager;
        private readonly IFileTransmissionManager _fileTransmissionManager;
        private readonly IEnterValueValidator _enterValueValidator;
        private readonly IAccessScriptChecker _accessScriptChecker;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;

        /// <summary>
        /// Both the visible and the stored value are empty. It is passed to OnReferenceSelected to
        /// clear a reference when a dialog returns a negative record id.
        /// </summary>
        private readonly FormItemValue EmptyReferenceItemValue = new FormItemValue(string.Empty, string.Empty);

        /// <summary>
        /// These message delegates default to no-op actions, so unassigned ones can be invoked
        /// directly without a null check.
        /// </summary>
        public Action<string> ShowSpinner { get; set; } = ActionStub.NullAction;

        public Action HideSpinner { get; set; } = ActionStub.NullAction;

        public Action<string> ShowErrorMessage { get; set; } = ActionStub.NullAction;

        public Action<string> ShowInfoToast { get; set; } = ActionStub.NullAction;

        public Action<string> ShowWarningToast { get; set; } = ActionStub.NullAction;

        public Action<string> UpdateLoadingMessage { get; set; } = ActionStub.NullAction;

        public Action<string> ShowHint { get; set; } = ActionStub.NullAction;

        public Action UnknownRowType { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Defaults to a static NullAction overload that only writes a debug log line, so touching
        /// an Rtl field before this is assigned shows nothing.
        /// </summary>
        public Action<FormParams, RelatedItemParams, bool, IList<int>, Action<IList<int>, int>> ShowRtlDialog { get; set; } =
            NullAction;

        public Action<FormParams, RelatedItemParams, bool, IList<int>, Action<IList<int>, int>> OpenRtlView { get; set; } =
            NullAction;

        public Action<int, string, string, bool> ShowGeoJsonDialog { get; set; } =
            NullAction;

        public Action<string, string, string> ShowFormattedTextDialog { get; set; } = NullAction;

        public Action<int, int, int, int, int> OpenForm { get; set; } = ActionStub.NullAction;

        public Action<CustomObjectFormItem, Action<string>> ShowConnectorGraphDialog { get; set; } = NullAction;

        /// <summary>
        /// Raised with the field id after a handler has written a new value. Dependent reference
        /// fields cleared by OnReferenceSelected get no event of their own.
        /// </summary>
        public event EventHandler<IntEventArgs> FieldValueChangeEvent;

        /// <summary>
        /// Unlike the properties above, these dialog delegates have no default and hold null until
        /// they are assigned.
        /// </summary>
        public Action<Func<string, Tuple<bool, string>>, string, string, KeyboardTypes, string, int?> ShowEditTextDialog { get; set; }

        public Action<string, string> ShowReadOnlyTextDialog { get; set; }

        public Action<Action<bool>, string, string> ShowOptionsDialogBoolean { get; set; }

        public Action<Action<OptionItem>, string, IList<OptionItem>, string> ShowOptionsDialog { get; set; }

        public Action<Action<IList<OptionItem>>, string, IList<OptionItem>, IList<OptionItem>> ShowMultiselectOptionsDialog { get; set; }

        public Action<Action<string>, string, string, bool> ShowDateTimePickerDialog { get; set; }

        public Action<Action<bool>, CustomObjectFormItem, string> ShowTextSignatureDialog { get; set; }

        public Action<byte[], bool, Action<byte[]>, WatermarkArgs> ShowSignatureDialog { get; set; }

        public Action<Action<FormItemValue>, string, IList<FormItemValue>, Func<string, int, IList<FormItemValue>>, int> ShowReferenceDialog { get; set; }

        public Action<Action<int>, int, IList<CustomObjectFormItem>> ShowReferenceGridViewDialog { get; set; }

        public Action<Action<string>, string, string, IList<JournalItem>> ShowJournalDialog { get; set; }

        public Action<string, string, IList<DialogAction>> ShowRequestDialog { get; set; }

        public Action<int, bool, Action<string>> ShowFileFieldValue { get; set; }

        public Action<Action<string>, string, string> ShowFaIconDialog { get; set; }

        /// <summary>
        /// Invoked with the proposed stored value and the field id before any write; returning
        /// false cancels the change. A null hook counts as approval through the ?? true used by
        /// every handler.
        /// </summary>
        public Func<string, int, bool> ExecuteOnChangeCallbacks { get; set; }

        public Action<FormParams, int, Action<int, int>> ShowGlobalReferenceChooseModelDialog { get; set; }

        public Action<FormParams, RelatedItemParams, Action<int, int>> ShowGlobalReferenceGridViewDialog { get; set; }

        /// <summary>
        /// Only stores the collaborators. Nothing is loaded here, so form data is read through
        /// _formPresenterData at touch time.
        /// </summary>
        public CustomObjectFormEnterValueOperation(
            ICustomFieldController customFieldController,
            ICustomFieldAuditController customFieldAuditController,
            ICustomInstanceController customInstanceController,
            Zenralix.Interfaces.Components.Custom.Forms.Controllers.ICustomFormController formController,
            ICustomPermissionController permissionController,
            ICustomObjectFormPresenterData formPresenterData,
            IL10NProvider l10NProvider,
            IUserController userController,
            IUserProfileController userProfileController,
            ISettings settings,
            IGeoJsonController geoJsonController,
            IRemoteSettingsController remoteSettingsController,
            IStorageManager storageManager,
            IFileTransmissionManager fileTransmissionManager,
            IEnterValueValidator enterValueValidator,
            IAccessScriptChecker accessScriptChecker,
            IInternetConnectionChecker internetConnectionChecker,
            IJsEnvironmentBuilder jsEnvironmentBuilder)
        {
            _customFieldController = customFieldController;
            _customFieldAuditController = customFieldAuditController;
            _customInstanceController = customInstanceController;
            _formController = formController;
            _permissionController = permissionController;
            _formPresenterData = formPresenterData;
            _l10NProvider = l10NProvider;
            _userController = userController;
            _userProfileController = userProfileController;
            _geoJsonController = geoJsonController;
            _remoteSettingsController = remoteSettingsController;
            _settings = settings;
            _storageManager = storageManager;
            _fileTransmissionManager = fileTransmissionManager;
            _enterValueValidator = enterValueValidator;
            _accessScriptChecker = accessScriptChecker;
            _internetConnectionChecker = internetConnectionChecker;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
        }

        public void OnTouchedFormField(string fieldAlias, FormSections section)
        {
            // An alias with no matching form item is ignored silently. With duplicate aliases the
            // first item wins, and handling continues by its id.
            var field = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldAlias == fieldAlias);
            if (field is null)
            {
                return;
            }

            OnTouchedFormField(field.FieldId, section);
        }

        public void OnTouchedFormField(int fieldId, FormSections section)
        {
            try
            {
                // Stored before the lookup, so helpers such as GetRelatedParams and the OK
                // handlers use this id even when no item matches.
                _fieldIdOfTouchField = fieldId;
                _touchedField = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);

                var fieldType = _touchedField?.FieldType ?? CustomFieldType.Unknown;
                var fieldName = _touchedField?.FieldName ?? string.Empty;
                // Missing items stop here. Disabled fields touched in the header also stop, except
                // Text, File, Geo, ConnectorGraph and Signature, which still open to show their
                // value. Disabled fields in other sections pass this check and rely on the
                // per-type code below.
                if (_touchedField == null
                    || (!_touchedField.IsEnabled && section == FormSections.Header
                            && _touchedField.FieldType != CustomFieldType.Text
                            && _touchedField.FieldType != CustomFieldType.File
                            && _touchedField.FieldType != CustomFieldType.Geo
                            && _touchedField.FieldType != CustomFieldType.ConnectorGraph
                            && _touchedField.FieldType != CustomFieldType.Signature))
                {
                    return;
                }

                // When the remote CoEngine setting is 2 or more, the numeric editors get 16 as
                // their last argument; otherwise they get null. GetCoEngine returns 1 when
                // settings cannot be read, which selects null.
                int? keyboardType = GetCoEngine() >= 2 ? 16 : null;

                switch (fieldType)
                {
                    case CustomFieldType.Float:
                        ShowEditTextDialog?.Invoke(
                            OnEditTextOk,
                            fieldName,
                            ConstructDialogSubTitle(),
                            KeyboardTypes.Float,
                            _touchedField?.FieldVisibleValue,
                            keyboardType);
                        break;
                    case CustomFieldType.Integer:
                        ShowEditTextDialog?.Invoke(
                            OnEditTextOk,
                            fieldName,
                            ConstructDialogSubTitle(),
                            KeyboardTypes.Integer,
                            _touchedField?.FieldVisibleValue,
                            keyboardType);
                        break;
                    case CustomFieldType.Text:
                        // The order of checks matters. An enabled signature-text field gets the
                        // signature flow, and other enabled text opens the editor limited by
                        // MaxLength. Disabled non-signature text with a value opens read-only.
                        // Anything left, such as a disabled signature or an empty disabled field,
                        // is reported as an unknown row.
                        if (_touchedField.IsSignature && _touchedField.IsEnabled)
                        {
                            OnTextSignatureFieldTouched();
                        }
                        else if (_touchedField.IsEnabled)
                        {
                            ShowEditTextDialog?.Invoke(
                                OnEditTextOk,
                                fieldName,
                                string.Empty,
                                KeyboardTypes.Text,
                                _touchedField?.FieldVisibleValue,
                                _touchedField?.MaxLength);
                        }
                        else if (!_touchedField.IsEnabled
                            && !_touchedField.IsSignature
                            && !string.IsNullOrEmpty(_touchedField?.FieldVisibleValue))
                        {
                            ShowReadOnlyTextDialog?.Invoke(fieldName, _touchedField?.FieldVisibleValue);
                        }
                        else
                        {
                            UnknownRowType();
                        }

                        break;
                    case CustomFieldType.Signature:
                        OnSignatureFieldTouched();
                        break;
                    case CustomFieldType.Boolean:
                        // Tristate booleans let the user choose in the options dialog. Two-state
                        // booleans toggle without a dialog: an empty value counts as "false", so
                        // "" becomes true and "true" becomes false. Convert.ToBoolean throws
                        // FormatException for other text, and the catch below logs it.
                        if (_touchedField.FieldSubType != null && (CustomFieldBooleanType)_touchedField.FieldSubType == CustomFieldBooleanType.Tristate)
                        {
                            ShowOptionsDialogBoolean(OnBooleanOk, fieldName, _touchedField.FieldValue);
                        }
                        else
                        {
                            var value = !Convert.ToBoolean(string.IsNullOrEmpty(_touchedField.FieldValue)
                                ? "false"
                                : _touchedField.FieldValue);
                            OnBooleanOk(value);
                        }

                        break;
                    case CustomFieldType.Options:
                        // Only options marked IsVisible are offered. For multiselect the current
                        // selection comes from GetSelectedOptionsItems, while single select passes
                        // the raw stored value.
                        if (_touchedField.Multiselect)
                        {
                            var visibleItemsBoxes = _touchedField.Options.Where(x => x.IsVisible).ToList();
                            ShowMultiselectOptionsDialog?.Invoke(
                                OnMultiselectOptionsOk,
                                fieldName,
                                visibleItemsBoxes,
                                GetSelectedOptionsItems());
                        }
                        else
                        {
                            var visibleItemsBoxes = _touchedField.Options.Where(x => x.IsVisible).ToList();
                            ShowOptionsDialog(OnOptionsOk, fieldName, visibleItemsBoxes, _touchedField.FieldValue);
                        }

                        break;
                    case CustomFieldType.DateTime:
                        ShowDateTimePickerDialog(OnDateTimeOk, fieldName, _touchedField.FieldValue, _touchedField.IsOnlyDate);
                        break;
                    case CustomFieldType.Reference:
                        OnReferenceFieldTouched();
                        break;
                    case CustomFieldType.Rtl:
                        OnRtlFieldTouched(section);
                        break;
                    case CustomFieldType.Journal:
                        GetJournalMessagesAndShow();
                        break;
                    case CustomFieldType.File:
                        // A disabled file field with no value has nothing to show, so the touch is
                        // ignored. A disabled field with a value still opens, read-only.
                        if (!_touchedField.IsEnabled && string.IsNullOrEmpty(_touchedField.Value))
                        {
                            return;
                        }

                        OnFileTypeTouch();
                        break;
                    case CustomFieldType.Geo:
                        // A Geo field without a value first gets a new GeoJson record, and its id
                        // becomes the stored value only if the change callback approves. If
                        // creation fails, the dialog still opens with the empty value. If the
                        // callback vetoes, no dialog is shown.
                        var fieldValue = _touchedField.Value;
                        if (string.IsNullOrEmpty(_touchedField.Value))
                        {
                            var result = _geoJsonController.CreateNewGeoJson(_touchedField.ObjectId, _touchedField.FieldId);
                            if (result.Status == ResourceAccess.Ok)
                            {
                                fieldValue = $"{result.Id}";
                                var callbackOk = ExecuteOnChangeCallbacks?.Invoke(fieldValue, _fieldIdOfTouchField) ?? true;
                                if (!callbackOk)
                                {
                                    return;
                                }

                                var customObjectFormItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
                                if (customObjectFormItem != null)
                                {
                                    customObjectFormItem.FieldVisibleValue = fieldValue;
                                    customObjectFormItem.FieldValue = fieldValue;
                                    RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
                                }
                            }
                        }

                        ShowGeoJsonDialog(_fieldIdOfTouchField, fieldName, fieldValue, !_touchedField.IsEnabled);
                        break;
                    case CustomFieldType.FormattedText:
                        ShowFormattedTextDialog(fieldName, _settings.Host, _touchedField.FieldValue);
                        break;
                    case CustomFieldType.ConnectorGraph:
                        ShowConnectorGraphDialog(_touchedField, OnConnectorGraphChanged);
                        break;
                    // These types open the plain text editor with no subtitle and no length
                    // argument. Their input is written through OnEditTextOk, whose CheckValue
                    // accepts any text for them.
                    case CustomFieldType.DateTimeWithinTimezone:
                    case CustomFieldType.Ownership:
                    case CustomFieldType.DateTimeIana:
                    case CustomFieldType.DateWithinTimezone:
                        ShowEditTextDialog(
                            OnEditTextOk,
                            fieldName,
                            string.Empty,
                            KeyboardTypes.Text,
                            _touchedField?.FieldVisibleValue,
                            null);
                        break;
                    case CustomFieldType.FaIcon:
                        ShowFaIconDialog?.Invoke(OnFaIconOk, fieldName, _touchedField.FieldValue);
                        break;
                    case CustomFieldType.GlobalReference:
                        OnGlobalReferenceFieldTouched();
                        break;
                    // Unknown, ButtonForm and any type not listed above report an unknown row
                    // instead of opening an editor.
                    case CustomFieldType.Unknown:
                    case CustomFieldType.ButtonForm:
                    default:
                        UnknownRowType();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from lookups, parsing or delegates during dispatch is logged and
                // swallowed, so the caller sees no error for a failed touch.
                Logger.Error($"OnTouchedFormField throw {ex.Message} {ex.StackTrace}", ex);
            }
        }

        /// <summary>
        /// With no stored image and no edit right, the user only gets an error. With an image but
        /// no right, the dialog opens read-only. The watermark factor is the remote FontSize with
        /// "em" removed: if "1.5em" yields 1.5, the font is 30 and the spacing 150. A missing
        /// FontSize gives factor 1, font 20 and spacing 100.
        /// </summary>
        private void OnSignatureFieldTouched()
        {
            var imageBytes = SignatureFieldHelper.GetImageBytes(_touchedField.FieldValue);
            // Edit rights need the field to be enabled and the permission check to pass. The
            // permission check only runs for enabled fields because && short-circuits.
            var hasEditPermission = _touchedField.isEnabled && IsCreatePermitted(_touchedField.ObjectId);
            if (!SignatureFieldHelper.HasImage(imageBytes) && !hasEditPermission)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("cant_update_field", "You can’t update this field"));
                return;
            }

            var watermarkSettings = _remoteSettingsController.GetRemoteSettings().Watermark;
            var fontSize = string.IsNullOrEmpty(watermarkSettings?.FontSize)
                ? 1
                : (float)(watermarkSettings?.FontSize?.Replace("em", "").ToDouble() ?? 1);

            ShowSignatureDialog?.Invoke(
                imageBytes,
                !hasEditPermission,
                OnSaveSignature,
                new WatermarkArgs {
                    Title = _l10NProvider.GetStringFor("signature", "Signature"),
                    Text = watermarkSettings?.Text ?? _remoteSettingsController.GetRemoteSettings()?.ProjectName ?? _l10NProvider.GetStringFor("signature", "Signature"),
                    Color = watermarkSettings?.TextColor ?? DefaultColorHex,
                    FontSize = fontSize * DefaultFontSize,
                    Angle = DefaultAngle,
                    Distance = fontSize * DefaultFontSize * DistanceMultiplier,
                    Enabled = watermarkSettings?.Enable ?? true
                }
            );
        }

        /// <summary>
        /// With the remote host reachable, both Create and Edit must pass; offline, only Edit is
        /// checked.
        /// </summary>
        private bool IsCreatePermitted(int coId)
        {
            if (_internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Ok)
            {
                return HasPermission(PermissionNames.Create, coId)
                    && HasPermission(PermissionNames.Edit, coId);
            }

            return HasPermission(PermissionNames.Edit, coId);
        }

        /// <summary>
        /// Reads the cached permission entries for the object, and an empty cache triggers one
        /// synchronous sync and a reread. An action with no entry is allowed. An entry's Rule is
        /// evaluated as a script, and the script's result decides.
        /// </summary>
        private bool HasPermission(PermissionNames permissionName, int coId)
        {
            var permissions = _permissionController.GetEntriesBy(coId);
            if (permissions.Count == 0)
            {
                _permissionController.SyncForCoBySync(coId, 0);
                permissions = _permissionController.GetEntriesBy(coId);
            }

            // If the reread yields null, no entry is found and the action is allowed.
            var permission = permissions?.FirstOrDefault(x => x.Action.Equals(permissionName.GetDescription()));

            return permission is null || CalculateScript(coId, permission.Rule);
        }

        /// <summary>
        /// Builds a script environment configured for the given object id, evaluates the rule as a
        /// boolean function, and disposes the environment before returning the result.
        /// </summary>
        private bool CalculateScript(int coId, string script)
        {
            var jsEnv = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId));
            var result = jsEnv.CalculateFunction(script, false, false);
            jsEnv.Dispose();

            return result;
        }

        /// <summary>
        /// Runs on a background task. The encoded image is offered to the change callback first. On
        /// approval the item gets the encoded value, and its visible text becomes "Signed" for a
        /// non-empty byte array or "Unsigned" for null or empty input.
        /// </summary>
        private void OnSaveSignature(byte[] signatureBytes)
        {
            Task.Factory.StartNew(() => {
                var callbackOk = ExecuteOnChangeCallbacks?.Invoke(
                    SignatureFieldHelper.ConstructValue(signatureBytes),
                    _fieldIdOfTouchField) ?? true;
                if (!callbackOk)
                {
                    return;
                }

                var customObjectFormItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
                if (customObjectFormItem is null)
                {
                    return;
                }

                customObjectFormItem.FieldVisibleValue = signatureBytes is not null && signatureBytes.Length > 0 ? "Signed" : "Unsigned";
                customObjectFormItem.FieldValue = SignatureFieldHelper.ConstructValue(signatureBytes);
                RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
            });
        }

        /// <summary>
        /// Opens the form of one linked record from an Rtl list. The target model and view come
        /// from the field's first reference, or 0 when there is none. Disabled or missing fields
        /// ignore the tap.
        /// </summary>
        public void OnTouchedFormRtlItem(int fieldId, int rtlItem)
        {
            _fieldIdOfTouchField = fieldId;
            _touchedField = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (_touchedField == null || !_touchedField.IsEnabled)
            {
                return;
            }

            var coId = _touchedField.References?.FirstOrDefault()?.CoId ?? 0;
            var viewId = _touchedField.References?.FirstOrDefault()?.ViewId ?? 0;
            var objectId = _touchedField.ObjectId;
            var instanceId = _touchedField.InstanceId;

            OpenForm?.Invoke(coId, rtlItem, viewId, objectId, instanceId);
        }

        /// <summary>
        /// Sets a value without a dialog, after retargeting the touched-field state. Text goes to
        /// OnEditTextOk, and Options go to OnOptionsOk(string) only when the text equals the Value
        /// of some leaf option. Any other type, or an unknown option value, throws
        /// ArgumentException with a localized message. An unknown field id is only logged.
        /// </summary>
        public void SetTextValueBy(int fieldIdOfTouchField, string editableText)
        {
            _fieldIdOfTouchField = fieldIdOfTouchField;
            _touchedField = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (_touchedField == null)
            {
                Logger.Error($"Not found field with id: {fieldIdOfTouchField}, " +
                             $"for set text: {editableText}");
                return;
            }

            switch (_touchedField.FieldType)
            {
                case CustomFieldType.Text:
                    OnEditTextOk(editableText);
                    break;
                case CustomFieldType.Options:
                    if (EnumContainsValue(editableText))
                    {
                        OnOptionsOk(editableText);
                        break;
                    }

                    Logger.Error($"Possible only for text fields. FieldId: {fieldIdOfTouchField}, " +
                                 $"text: {editableText}");
                    throw new ArgumentException(_l10NProvider.GetStringFor("possible_only_for_text_fields", "Possible only for text fields"));

                default:
                    Logger.Error($"Possible only for text fields. FieldId: {fieldIdOfTouchField}, " +
                                 $"text: {editableText}");
                    throw new ArgumentException(_l10NProvider.GetStringFor("possible_only_for_text_fields", "Possible only for text fields"));
            }
        }

        /// <summary>
        /// Packs the current form context into the parameters passed to Rtl and global-reference
        /// dialogs.
        /// </summary>
        private FormParams GetFormParams()
        {
            return new FormParams
            {
                CiId = _formPresenterData.InstanceId,
                CoId = _formPresenterData.ObjectId,
                ParentCiId = _formPresenterData.ParentCiId,
                ParentCoId = _formPresenterData.ParentCoId,
                ParentViewId = _formPresenterData.ViewId,
                ParentFieldId = _formPresenterData.ParentFieldId,
                FormId = _formPresenterData.FormId,
                FormItems = _formPresenterData.FormItems
            };
        }

        /// <summary>
        /// With isView, the form definition is loaded, and its ReferencesToList entry for the
        /// touched field supplies model, view and Id. Otherwise, or when no entry exists, model and
        /// view come from the field's first reference, and Id is -1. Any value found in neither
        /// source is -1.
        /// </summary>
        private RelatedItemParams GetRelatedParams(bool isView)
        {
            var customForm = isView ? _formController.GetEntryBy(_formPresenterData.ObjectId, _formPresenterData.FormId) : null;
            var referenceToList = customForm?.ReferencesToList?.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);

            return new RelatedItemParams
            {
                CoId = referenceToList?.CoId ?? _touchedField?.References?.FirstOrDefault()?.CoId ?? -1,
                ViewId = referenceToList?.ViewId ?? _touchedField?.References?.FirstOrDefault()?.ViewId ?? -1,
                FieldId = _fieldIdOfTouchField,
                FieldName = _touchedField?.FieldName ?? string.Empty,
                Id = referenceToList?.Id ?? -1
            };
        }

        /// <summary>
        /// Builds the "Should be between" hint for numeric editors. The field's own MinValue and
        /// MaxValue win, and defaults fill only the missing side. With CoEngine 2 or more, floats
        /// use the FieldBoundaryValues range for every subtype; otherwise the subtype picks the
        /// default pair. Non-numeric types get an empty subtitle.
        /// </summary>
        private string ConstructDialogSubTitle()
        {
            switch (_touchedField.FieldType)
            {
                case CustomFieldType.Float:
                    if (GetCoEngine() >= 2)
                    {
                        return string.Format(
                            _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                            _touchedField.MinValue ?? FieldBoundaryValues.FloatMin.ToDecimalString(),
                            _touchedField.MaxValue ?? FieldBoundaryValues.FloatMax.ToDecimalString());
                    }

                    // GetFloatSubType treats a missing or non-float subtype as Double, so such
                    // fields get the Double pair below rather than the long range listed under
                    // Unknown.
                    switch (GetFloatSubType(_touchedField.FieldSubType))
                    {
                        case CustomFieldFloatType.Single:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? (-99_999_999.99d).ToDoubleString(),
                                _touchedField.MaxValue ?? (99_999_999.99d).ToDoubleString());
                        case CustomFieldFloatType.Double:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? (-2_147_483_648d).ToDoubleString(),
                                _touchedField.MaxValue ?? (2_147_483_647d).ToDoubleString());
                        case CustomFieldFloatType.Unknown:
                        default:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? ((decimal)long.MinValue).ToDecimalString(),
                                _touchedField.MaxValue ?? ((decimal)long.MaxValue).ToDecimalString());
                    }

                case CustomFieldType.Integer:
                    // GetIntSubtype treats a missing subtype as Int16. Int64 and unlisted subtypes
                    // use BigintMinValue and BigintMaxValue, which read the remote range. Example:
                    // an Int16 field with MaxValue "500" and no MinValue shows -32768 and 500.
                    switch (GetIntSubtype(_touchedField.FieldSubType))
                    {
                        case CustomFieldIntegerType.Byte:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? $"{byte.MinValue}",
                                _touchedField.MaxValue ?? $"{byte.MaxValue}");
                        case CustomFieldIntegerType.Int16:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? $"{Int16.MinValue}",
                                _touchedField.MaxValue ?? $"{Int16.MaxValue}");
                        case CustomFieldIntegerType.Int32:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? $"{Int32.MinValue}",
                                _touchedField.MaxValue ?? $"{Int32.MaxValue}");
                        case CustomFieldIntegerType.Int64:
                        default:
                            return string.Format(
                                _l10NProvider.GetStringFor("should_be_between", "Should be between {0} and {1}"),
                                _touchedField.MinValue ?? $"{BigintMinValue()}",
                                _touchedField.MaxValue ?? $"{BigintMaxValue()}");
                    }

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any failure reading remote settings, including null settings, yields 1, which takes the
        /// branches meant for CoEngine below 2.
        /// </summary>
        private float GetCoEngine()
        {
            try
            {
                return _remoteSettingsController.GetRemoteSettings().CoEngine;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// A configured range is used only when it has exactly two entries, read as [min, max];
        /// anything else falls back to the full long range. Both methods fetch the settings again
        /// on each call.
        /// </summary>
        private long BigintMinValue()
        {
            if (_remoteSettingsController.GetRemoteSettings()?.VarTypes?.Integer?.Range?.Count == 2)
            {
                return _remoteSettingsController.GetRemoteSettings().VarTypes.Integer.Range[0];
            }

            return long.MinValue;
        }

        private long BigintMaxValue()
        {
            if (_remoteSettingsController.GetRemoteSettings()?.VarTypes?.Integer?.Range?.Count == 2)
            {
                return _remoteSettingsController.GetRemoteSettings().VarTypes.Integer.Range[1];
            }

            return long.MaxValue;
        }

        /// <summary>
        /// A signed text field needs its signature file in local storage before the dialog opens.
        /// The last attachment's file name is checked in storage. If the file is absent, it is
        /// downloaded, and OnFinishLoadingProcess opens the dialog on success. An unsigned field
        /// opens the dialog at once.
        /// </summary>
        private void OnTextSignatureFieldTouched()
        {
            if (!string.IsNullOrEmpty(_touchedField.Value))
            {
                var attachment = _touchedField.FieldAttachments.LastOrDefault();
                var attachmentName = GetAttachmentName(attachment);
                if (string.IsNullOrEmpty(attachmentName))
                {
                    ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("no_signature_file", "Signature file is absent"));
                    return;
                }

                var isFileExist = _storageManager.IsFileExist(attachmentName);
                if (!isFileExist)
                {
                    DownloadAttachmentFile(attachment?.ServerRelativePath);
                    return;
                }
            }

            ShowTextSignatureDialog(
                OnSignatureOk,
                    _touchedField,
                    _touchedField.FieldName ?? string.Empty);

        }

        /// <summary>
        /// Prefers the local path, then the server path, and returns only the file name, so
        /// "/files/a/sign.png" gives "sign.png". Returns empty when there is no attachment or
        /// neither path is set.
        /// </summary>
        private string GetAttachmentName(CustomAttachmentPicture attachment)
        {
            if (attachment is null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(attachment.LocalAbsolutePath))
            {
                return Path.GetFileName(attachment.LocalAbsolutePath);
            }

            if (!string.IsNullOrEmpty(attachment.ServerRelativePath))
            {
                return Path.GetFileName(attachment.ServerRelativePath);
            }

            return string.Empty;
        }

        /// <summary>
        /// The URL is the configured host with the server-relative path appended directly; no
        /// separator is inserted between them.
        /// </summary>
        private void DownloadAttachmentFile(string serverRelativePath)
        {
            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."));
            var url = $"{_settings.Host}{serverRelativePath}";

            _fileTransmissionManager.DownloadFileAsync(
                url,
                OnFinishLoadingProcess,
                UpdateLoadingProgress,
                0,
                0);
        }

        /// <summary>
        /// Download completion for a text signature. It hides the spinner, then on success shows a
        /// toast and opens the dialog for the field still held in _touchedField. On failure it only
        /// shows an error.
        /// </summary>
        private void OnFinishLoadingProcess(
            bool success,
            string fileName)
        {
            HideSpinner?.Invoke();
            if (success)
            {
                ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("file_success_downloaded", "File successfully downloaded"));
                ShowTextSignatureDialog(
                    OnSignatureOk,
                        _touchedField,
                        _touchedField.FieldName ?? string.Empty);

                return;
            }

            ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("download_error", "Download error"));
        }

        /// <summary>
        /// Progress is shown as a whole percentage, so 42 becomes "42%"; the file name is not used.
        /// </summary>
        private void UpdateLoadingProgress(
            int percent,
            string fileName)
        {
            UpdateLoadingMessage?.Invoke($"{percent}%");
        }

        /// <summary>
        /// Reference fields open the grid only when the access script allows the first referenced
        /// model and view. Both default to 0 when the field has no references.
        /// </summary>
        private void OnReferenceFieldTouched()
        {
            var coId = _touchedField.References?.FirstOrDefault()?.CoId ?? 0;
            var viewId = _touchedField.References?.FirstOrDefault()?.ViewId ?? 0;
            if (!_accessScriptChecker.CanOpenView(coId, viewId, out var errorString))
            {
                ShowErrorMessage?.Invoke(errorString);
                return;
            }

            ShowReferenceGridView();
        }

        /// <summary>
        /// After the same access check, a header touch opens a dialog whose params come from the
        /// field's references. A body touch opens a full view whose params come from the form's
        /// ReferencesToList. Other sections do nothing. The current selection is parsed from the
        /// stored comma-separated ids.
        /// </summary>
        private void OnRtlFieldTouched(FormSections section)
        {
            var coId = _touchedField.References?.FirstOrDefault()?.CoId ?? 0;
            var viewId = _touchedField.References?.FirstOrDefault()?.ViewId ?? 0;
            if (!_accessScriptChecker.CanOpenView(coId, viewId, out var errorString))
            {
                ShowErrorMessage?.Invoke(errorString);
                return;
            }

            switch (section)
            {
                case FormSections.Header:
                    ShowRtlDialog(GetFormParams(), GetRelatedParams(false), !_touchedField.IsEnabled,
                            CurrentRtlValue(), OnRtlSelected);
                    break;
                case FormSections.Body:
                    OpenRtlView(GetFormParams(), GetRelatedParams(true), !_touchedField.IsEnabled,
                            CurrentRtlValue(), OnRtlSelected);
                    break;
            }
        }

        /// <summary>
        /// Defaults to 15 when the remote settings or the limit are absent.
        /// </summary>
        private int GetRecordsLimit()
        {
            return _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
        }

        /// <summary>
        /// Opens the reference grid from a background task. The chosen record id comes back through
        /// OnReferenceSelected(int).
        /// </summary>
        private void ShowReferenceGridView()
        {
            Task.Factory.StartNew(() => {
                GetRecordsLimit();

                ShowReferenceGridViewDialog(OnReferenceSelected, _touchedField.Id, _formPresenterData.FormItems);
            });
        }

        /// <summary>
        /// Shows the spinner, builds the journal on a background task, then opens the journal
        /// dialog. A new entry typed there goes through OnEditTextOk like a text edit. Failures
        /// hide the spinner and show the exception message.
        /// </summary>
        private void GetJournalMessagesAndShow()
        {
            ShowSpinner(_l10NProvider.GetStringFor("loading", "Loading..."));
            Task.Factory.StartNew(() => {
                try
                {
                    var items = MakeJournalItems();
                    HideSpinner();
                    ShowJournalDialog(s => {
                            OnEditTextOk(s);
                        }, _touchedField.FieldName,
                        _touchedField.FieldValue,
                        items);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message + " " + e.StackTrace, e);
                    HideSpinner();
                    ShowErrorMessage?.Invoke(e.Message);
                }
            });
        }

        /// <summary>
        /// Merges server journal entries with local audits for the field. Server entries are sorted
        /// by date, and an audit is appended only if it is later than the current last item.
        /// Because the last item moves as audits are appended, audits at T+1, T+3 and T+2 after a
        /// last entry at T keep only T+1 and T+3. Server entries get IsSync true, and audits get it
        /// only when their status is NotStored.
        /// </summary>
        private IList<JournalItem> MakeJournalItems()
        {
            var coId = _touchedField.ObjectId;
            var ciId = _touchedField.InstanceId;
            var fieldId = _touchedField.FieldId;
            var dynamicParams = _customInstanceController.GetJournalFieldSync(coId, ciId, fieldId);
            _userController.GetUsers();
            var result = new List<JournalItem>();
            if (dynamicParams != null && dynamicParams.Count > 0)
            {
                foreach (var dynamicParam in dynamicParams)
                {
                    var user = _userController.GetUserBy(dynamicParam.User.Id);

                    result.Add(
                        new JournalItem {
                            Text = dynamicParam.Text,
                            Date = dynamicParam.Date,
                            Name = user?.Name ?? string.Empty,
                            Surname = user?.Surname ?? string.Empty,
                            Id = dynamicParam.User.Id,
                            IsCurrentUser = _userProfileController.UserProfile.Id == dynamicParam.User.Id,
                            IsSync = true
                        });
                }
            }

            result = SortAscending(result);
            var audits = _customFieldAuditController.GetAudits(coId, ciId, fieldId);
            foreach (var audit in audits)
            {
                if (result.Count == 0 || audit.Date.CompareTo(result.Last().Date) > 0)
                {
                    var user = _userController.GetUserBy(audit.User.Id);

                    result.Add(
                        new JournalItem {
                            Text = audit.NewValue,
                            Date = audit.Date,
                            Name = user?.Name ?? string.Empty,
                            Surname = user?.Surname ?? string.Empty,
                            Id = audit.User.Id,
                            IsCurrentUser = _userProfileController.UserProfile.Id == audit.User.Id,
                            IsSync = audit.Status == AuditStatuses.NotStored
                        });
                }
            }

            result = SortAscending(result);

            return result;
        }

        /// <summary>
        /// Sorts in place by Date and returns the same list. List.Sort is not stable, so entries
        /// with equal dates may change order.
        /// </summary>
        private List<JournalItem> SortAscending(List<JournalItem> list)
        {
            if (list.Count > 0)
            {
                list.Sort((a, b) => a.Date.CompareTo(b.Date));
            }

            return list;
        }

        /// <summary>
        /// Parses the stored comma-separated record ids, so "12,40" gives [12, 40]. An empty value
        /// gives an empty list, and a non-numeric piece makes int.Parse throw.
        /// </summary>
        private IList<int> CurrentRtlValue()
        {
            if (!string.IsNullOrEmpty(_touchedField.Value))
            {
                return _touchedField.Value.Split(',').Select(int.Parse).ToList();
            }

            return new List<int>();
        }

        /// <summary>
        /// Maps each stored value to a matching leaf anywhere in the option tree, keeping the
        /// stored order. A value adds one item per top-level subtree that contains it, so a value
        /// present in two subtrees is added twice.
        /// </summary>
        private IList<OptionItem> GetSelectedOptionsItems()
        {
            if (_touchedField == null || string.IsNullOrEmpty(_touchedField.FieldValue))
            {
                return new List<OptionItem>();
            }

            var selectedValues = _touchedField.FieldValue.ToStringArray();
            var options = new List<OptionItem>();
            foreach (var selectedValue in selectedValues)
            {
                foreach (var itemOption in _touchedField.Options ?? new List<OptionItem>())
                {
                    var found = FindSelectedEnumOption(itemOption, selectedValue);
                    if (found != null)
                    {
                        options.Add(found);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Depth-first search. A node without Body is a leaf and matches when its Value equals the
        /// text. A node with Body is a group that is never matched itself and returns the first
        /// match among its children. Returns null when nothing matches.
        /// </summary>
        private OptionItem FindSelectedEnumOption(OptionItem item, string factValue)
        {
            if (item.Body is null)
            {
                if (!Equals(item.Value, factValue))
                {
                    return null;
                }

                return item;
            }

            return item.Body
                .Select(subItem => FindSelectedEnumOption(subItem, factValue))
                .FirstOrDefault(found => found is not null);
        }

        /// <summary>
        /// True when any leaf in the option tree has the given Value; a null Options list counts as
        /// empty.
        /// </summary>
        private bool EnumContainsValue(string factValue)
        {
            return (_touchedField.Options ?? new List<OptionItem>())
                .Select(item => FindSelectedEnumOption(item, factValue))
                .Any(selectedItem => selectedItem is not null);
        }

        /// <summary>
        /// With exactly one referenced model, the access check runs and the grid for that model
        /// opens directly. With any other count, a dialog first lets the user choose the model.
        /// Both dialogs are opened from background tasks and report back through
        /// OnGlobalReferenceSelected.
        /// </summary>
        private void OnGlobalReferenceFieldTouched()
        {
            var visibleItems = _touchedField.References.Count;
            if (visibleItems == 1)
            {
                if (!_accessScriptChecker.CanOpenView(_touchedField.References.FirstOrDefault()?.CoId ?? 0,
                    _touchedField.References.FirstOrDefault()?.ViewId ?? 0, out var errorString))
                {
                    ShowErrorMessage?.Invoke(errorString);
                    return;
                }

                Task.Factory.StartNew(() =>
                {
                    ShowGlobalReferenceGridViewDialog?.Invoke(GetFormParams(), new RelatedItemParams {
                        CoId = _touchedField.References.FirstOrDefault()?.CoId ?? -1,
                        ViewId = _touchedField.References.FirstOrDefault()?.ViewId ?? -1,
                        DisplayFormat = _touchedField.References.FirstOrDefault()?.DisplayFormat,
                        Qualifier = _touchedField.References.FirstOrDefault()?.Qualifier,
                        FieldId = _fieldIdOfTouchField,
                        FieldName = _touchedField.FieldName
                    }, OnGlobalReferenceSelected);
                });
                return;
            }

            Task.Factory.StartNew(()
                => {
                    ShowGlobalReferenceChooseModelDialog?.Invoke(GetFormParams(), _touchedField.Id,
                            OnGlobalReferenceSelected);
                });
        }

        /// <summary>
        /// A negative record id clears the field, and an unknown instance leaves it unchanged.
        /// Otherwise the stored value is JSON of a GlobalReferenceValue holding the model and
        /// record ids. The visible value is the display-formatted text, or the bare record id when
        /// formatting gives nothing.
        /// </summary>
        private void OnGlobalReferenceSelected(int coId, int ciId)
        {
            if (ciId < 0)
            {
                OnReferenceSelected(EmptyReferenceItemValue);
                return;
            }

            var instance = _customInstanceController.GetInstanceBy(coId, ciId);
            if (instance is null)
            {
                return;
            }

            var fieldVisibleValue = RefVisualValueInDisplayFormat(instance, $"{instance.Id}");
            var fieldValue = JsonConvert.SerializeObject(
                new GlobalReferenceValue(coId, instance.Id), Formatting.None);

            var formItemValue = new FormItemValue(fieldVisibleValue, fieldValue);
            OnReferenceSelected(formItemValue);
        }

        /// <summary>
        /// Opens the file value view for the touched field, read-only when the field is disabled.
        /// The resulting value is written by OnFileTypeResult.
        /// </summary>
        private void OnFileTypeTouch()
        {
            ShowFileFieldValue(_fieldIdOfTouchField, !_touchedField.IsEnabled, OnFileTypeResult);
        }

        /// <summary>
        /// Nothing happens when the filled state already matches whether a value is stored. Signing
        /// stores SignatureText, or "Signed" when that is empty, as both the visible and stored
        /// value. Clearing stores empty strings. The change callback sees the same value first.
        /// </summary>
        private void OnSignatureOk(bool isFilled)
        {
            var fieldValue = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (fieldValue == null || !fieldValue.IsSignature)
            {
                Logger.Error($"OnSignatureOk error");
                return;
            }

            if (isFilled && !string.IsNullOrEmpty(fieldValue.FieldValue) ||
                !isFilled && string.IsNullOrEmpty(fieldValue.FieldValue))
            {
                return;
            }

            var signatureText = string.IsNullOrEmpty(_touchedField.SignatureText)
                ? "Signed"
                : _touchedField.SignatureText;
            var callbackOk = ExecuteOnChangeCallbacks?.Invoke(isFilled ? signatureText : string.Empty, _fieldIdOfTouchField) ?? true;
            if (!callbackOk)
            {
                return;
            }

            fieldValue.FieldVisibleValue = isFilled ? signatureText : string.Empty;
            fieldValue.FieldValue = isFilled ? signatureText : string.Empty;
            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
            Logger.Trace($"OnSignatureOk");
        }

        /// <summary>
        /// Validation runs synchronously, so the edit dialog can show the returned error text. A
        /// changed value is then offered to the change callback and written on a background task,
        /// so success is returned before that write happens. An unchanged value returns success
        /// without any write.
        /// </summary>
        private Tuple<bool, string> OnEditTextOk(string editableText)
        {
            var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (formItem == null)
            {
                Logger.Error($"OnEditTextOk error");
                var anErrorOccured = _l10NProvider.GetStringFor("form_error", "Form error");
                return Tuple.Create(false, anErrorOccured);
            }

            var result = CheckValue(editableText, formItem);
            if (!result.Item1)
            {
                return result;
            }

            if (!Equals(formItem.Value, editableText))
            {
                Task.Factory.StartNew(() => {
                    var callbackOk = ExecuteOnChangeCallbacks?.Invoke(editableText, _fieldIdOfTouchField) ?? true;
                    if (callbackOk)
                    {
                        formItem.FieldVisibleValue = editableText;
                        formItem.FieldValue = editableText;
                        RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
                    }
                });
            }

            return Tuple.Create(true, string.Empty);
        }

        /// <summary>
        /// Empty text is always accepted, which lets any field be cleared. Text is checked against
        /// MaxLength, and Float and Integer against the field bounds and subtype. Other types are
        /// accepted as entered.
        /// </summary>
        private Tuple<bool, string> CheckValue(
            string editableText,
            CustomObjectFormItem formItem)
        {
            if (string.IsNullOrEmpty(editableText))
            {
                return Tuple.Create(true, string.Empty);
            }

            switch (formItem.FieldType)
            {
                case CustomFieldType.Text:
                    return _enterValueValidator.CheckTextValue(
                        editableText,
                        formItem.MaxLength);
                case CustomFieldType.Float:
                    return _enterValueValidator.CheckFloatValue(
                        editableText,
                        formItem.MinValue,
                        formItem.MaxValue,
                        GetFloatSubType(formItem.FieldSubType));
                case CustomFieldType.Integer:
                    return _enterValueValidator.CheckIntegerValue(
                        editableText,
                        formItem.MinValue,
                        formItem.MaxValue,
                        GetIntSubtype(formItem.FieldSubType));
                default:
                    return Tuple.Create(true, string.Empty);
            }
        }

        /// <summary>
        /// A subtype of any other kind, including null, falls back to Double here and to Int16 in
        /// GetIntSubtype. These same defaults drive both validation and the subtitle.
        /// </summary>
        private static CustomFieldFloatType GetFloatSubType(object subtypeObj)
        {
            return subtypeObj is CustomFieldFloatType subType ? subType : CustomFieldFloatType.Double;
        }

        private static CustomFieldIntegerType GetIntSubtype(object subtypeObj)
        {
            return subtypeObj is CustomFieldIntegerType subType ? subType : CustomFieldIntegerType.Int16;
        }

        /// <summary>
        /// Skips a value equal to the stored "true" or "false". Otherwise, after approval, it
        /// stores "true" or "false" and shows "Yes" or "No". An empty stored value never matches,
        /// so either choice from an empty field is written.
        /// </summary>
        private void OnBooleanOk(bool boolean)
        {
            var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (formItem == null || formItem.FieldType != CustomFieldType.Boolean)
            {
                Logger.Error($"OnBooleanOk error");
                return;
            }

            if (Equals(formItem.Value, "true") & boolean || Equals(formItem.Value, "false") && !boolean)
            {
                return;
            }

            // The callback receives the stored form "true" or "false" together with the item's own
            // FieldId.
            var callbackOk = ExecuteOnChangeCallbacks?.Invoke(boolean ? "true" : "false", formItem.FieldId) ?? true;
            if (!callbackOk)
            {
                return;
            }

            formItem.FieldVisibleValue = boolean ? "Yes" : "No";
            formItem.FieldValue = boolean ? "true" : "false";
            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
        }

        /// <summary>
        /// A group option opens a nested dialog with its visible children and this same callback,
        /// so the user drills down until a leaf is chosen. A leaf, or null (which clears the
        /// field), is written with its Name as visible text and its Value as stored text. This
        /// happens only when it differs from the current value and the callback approves.
        /// </summary>
        private void OnOptionsOk(OptionItem optionItem)
        {
            try
            {
                Logger.Trace($"OnOptionsOk({optionItem?.Value}) for _fieldIdOfTouchField = {_fieldIdOfTouchField}");
                if (optionItem?.Body is not null)
                {
                    var visibleItems = optionItem.Body.Where(x => x.IsVisible).ToList();
                    ShowOptionsDialog(OnOptionsOk, optionItem.Name, visibleItems, _touchedField.FieldValue);
                    return;
                }

                var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
                if (formItem == null || formItem.FieldType != CustomFieldType.Options)
                {
                    Logger.Error($"OnOptionsOk error");
                    return;
                }

                if (Equals(formItem.Value, optionItem?.Value ?? string.Empty))
                {
                    return;
                }

                var callbackOk = ExecuteOnChangeCallbacks?.Invoke(optionItem?.Value ?? string.Empty, _fieldIdOfTouchField) ?? true;
                if (!callbackOk)
                {
                    return;
                }

                formItem.FieldVisibleValue = optionItem?.Name ?? string.Empty;
                formItem.FieldValue = optionItem?.Value ?? string.Empty;
                RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
            }
            catch (Exception ex)
            {
                Logger.Error($"OnOptionsOk throws: {ex.Message} {ex.StackTrace}", ex);
            }
        }

        /// <summary>
        /// Stored and visible values are the selected Values and Names joined with ", ", in the
        /// order the dialog returned them; options a and b store "a, b". An identical joined string
        /// is skipped. A null list throws, and the catch logs it.
        /// </summary>
        private void OnMultiselectOptionsOk(IList<OptionItem> optionItems)
        {
            try
            {
                var optionStrings = string.Join(", ", optionItems.Select(x => x.Value).ToArray());
                Logger.Trace($"OnMultiselectOptionsOk({optionStrings}) for _fieldIdOfTouchField = {_fieldIdOfTouchField}");
                var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
                if (formItem is null || formItem.FieldType != CustomFieldType.Options)
                {
                    Logger.Error($"OnOptionsOk error");
                    return;
                }

                if (Equals(formItem.Value, optionStrings))
                {
                    return;
                }

                var callbackOk = ExecuteOnChangeCallbacks?.Invoke(optionStrings, _fieldIdOfTouchField) ?? true;
                if (!callbackOk)
                {
                    return;
                }

                formItem.FieldValue = optionStrings;
                formItem.FieldVisibleValue = string.Join(", ", optionItems.Select(x => x.Name).ToArray());
                RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex.Message} {ex.StackTrace}", ex);
            }
        }

        /// <summary>
        /// Date-only fields store the date as dd/MM/yyyy in the invariant culture and show the same
        /// pattern. Date-time fields store the picker string unchanged and show yyyy-MM-dd HH:mm in
        /// en-GB. An empty result clears both. The equality check comes before the callback, so an
        /// unchanged value never reaches it.
        /// </summary>
        private void OnDateTimeOk(string result)
        {
            var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (formItem == null || formItem.FieldType != CustomFieldType.DateTime)
            {
                Logger.Error($"OnDateTimeOk error");
                return;
            }

            var fieldValueBefore = formItem.Value;

            var visibleValue = string.Empty;
            var fieldValue = string.Empty;

            if (!string.IsNullOrEmpty(result))
            {
                var date = result.ToDateTime();

                visibleValue = formItem.IsOnlyDate
                    ? date.ToString("dd/MM/yyyy", CultureInfo.GetCultureInfo("en-GB"))
                    : date.ToString("yyyy-MM-dd HH:mm", CultureInfo.GetCultureInfo("en-GB"));

                fieldValue = formItem.IsOnlyDate ? date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : result;
            }

            if (Equals(fieldValueBefore, fieldValue) || !(ExecuteOnChangeCallbacks?.Invoke(fieldValue, _fieldIdOfTouchField) ?? true))
            {
                return;
            }

            formItem.FieldVisibleValue = visibleValue;
            formItem.FieldValue = fieldValue;
            Logger.Debug($"Set {formItem.FieldValue} to {formItem.FieldName} field");
            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
        }

        /// <summary>
        /// File results are written without comparing to the old value. Null becomes empty, and
        /// after approval the visible and stored values get the same string.
        /// </summary>
        private void OnFileTypeResult(string result)
        {
            var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (formItem is null || formItem.FieldType != CustomFieldType.File)
            {
                Logger.Error("OnFileTypeResult error");
                return;
            }

            var callbackOk = ExecuteOnChangeCallbacks?.Invoke(result ?? string.Empty, _fieldIdOfTouchField) ?? true;
            if (!callbackOk)
            {
                return;
            }

            formItem.FieldVisibleValue = result ?? string.Empty;
            formItem.FieldValue = result ?? string.Empty;
            Logger.Debug($"Set {formItem.FieldValue} to {formItem.FieldName} field");
            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
        }

        /// <summary>
        /// Same flow as OnFileTypeResult, for ConnectorGraph fields: no unchanged-value check, null
        /// becomes empty, and the visible and stored text are identical.
        /// </summary>
        private void OnConnectorGraphChanged(string result)
        {
            var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (formItem is null || formItem.FieldType != CustomFieldType.ConnectorGraph)
            {
                Logger.Error("OnConnectorGraphChanged error");
                return;
            }

            var callbackOk = ExecuteOnChangeCallbacks?.Invoke(result ?? string.Empty, _fieldIdOfTouchField) ?? true;
            if (!callbackOk)
            {
                return;
            }

            formItem.FieldVisibleValue = result ?? string.Empty;
            formItem.FieldValue = result ?? string.Empty;
            Logger.Debug($"Set {formItem.FieldValue} to {formItem.FieldName} field");
            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
        }

        private void OnFaIconOk(string result)
        {
            var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
            if (formItem == null || formItem.FieldType != CustomFieldType.FaIcon)
            {
                Logger.Error($"OnFaIconOk error");
                return;
            }

            // A result equal to the stored value, with null counting as empty, is skipped before
            // the callback, so the callback only sees real changes.
            if (Equals(formItem.Value, result ?? string.Empty) ||
                !(ExecuteOnChangeCallbacks?.Invoke(result ?? string.Empty, _fieldIdOfTouchField) ?? true))
            {
                return;
            }

            formItem.FieldValue = string.IsNullOrEmpty(result) ? string.Empty : result;
            formItem.FieldVisibleValue = string.IsNullOrEmpty(result) ? string.Empty : result;
            Logger.Debug($"Set {formItem.FieldValue} to {formItem.FieldName} field");
            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
        }

        private void RaiseFieldValueChangeEvent(int fieldId)
        {
            // Subscribers run on whichever thread made the change, which is a background task for
            // several handlers.
            FieldValueChangeEvent?.Invoke(this, new IntEventArgs(fieldId));
        }

        /// <summary>
        /// Writes a chosen reference after approval, then empties both values of every form item
        /// whose id is in the field definition's DependentFields. The change event is raised once,
        /// for the reference field, even when no form item matched the id.
        /// </summary>
        private void OnReferenceSelected(FormItemValue formItemValue)
        {
            if (formItemValue == null || !(ExecuteOnChangeCallbacks?.Invoke(formItemValue.FieldValue, _fieldIdOfTouchField) ?? true))
            {
                return;
            }

            if (_formPresenterData != null)
            {
                var formItem = _formPresenterData.FormItems.FirstOrDefault(
                        x => x.FieldId == _fieldIdOfTouchField);

                if (formItem != null)
                {
                    formItem.FieldVisibleValue = formItemValue.VisualValue;
                    formItem.FieldValue = formItemValue.FieldValue;
                }

                var objectId = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField)?.ObjectId ?? 0;
                // The field definition is fetched by the form item's object id, or 0 when the item
                // is missing. Only ICustomFieldReference definitions provide dependents; others
                // give an empty list.
                var field = this._customFieldController.GetModel().GetCustomFieldBy(objectId, _fieldIdOfTouchField);
                var dependentFields = (field as ICustomFieldReference)?.DependentFields ?? new List<int>();
                if (dependentFields.Count > 0)
                {
                    foreach (var id in dependentFields)
                    {
                        var populatedByRefField = _formPresenterData.FormItems.FirstOrDefault(
                        x => x.FieldId == id);

                        if (populatedByRefField != null)
                        {
                            populatedByRefField.FieldVisibleValue = string.Empty;
                            populatedByRefField.FieldValue = string.Empty;
                        }
                    }
                }

            }

            RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
        }

        /// <summary>
        /// A negative id clears the field, and an unknown instance leaves it unchanged. A found
        /// instance gets its display-formatted text, or "Record &lt;id&gt;", as the visible value,
        /// with the id as the stored value.
        /// </summary>
        private void OnReferenceSelected(int ciId)
        {
            if (ciId < 0)
            {
                OnReferenceSelected(EmptyReferenceItemValue);
                return;
            }

            var coId = _touchedField.References?.FirstOrDefault()?.CoId ?? 0;
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);
            if (instance is null)
            {
                return;
            }

            var fieldVisibleValue = $"Record {instance.Id}";
            fieldVisibleValue = RefVisualValueInDisplayFormat(instance, fieldVisibleValue);

            var formItemValue = new FormItemValue(fieldVisibleValue, $"{instance.Id}");
            OnReferenceSelected(formItemValue);
        }

        /// <summary>
        /// Uses the DisplayFormat of the field's reference whose model matches the instance,
        /// together with that model's field definitions. When the helper returns an empty string,
        /// the given fallback is kept.
        /// </summary>
        private string RefVisualValueInDisplayFormat(CustomInstance instance, string visualValue)
        {
            var classId = instance.CoId;
            var displayFormat = _touchedField.References?.FirstOrDefault(x => x.CoId == classId)?.DisplayFormat;

            var result = CustomFieldsHelper.RefVisualValueInDisplayFormat(_customFieldController.GetCustomFields(classId),
                instance, displayFormat, _l10NProvider);
            return result.Length > 0 ? result : visualValue;
        }

        /// <summary>
        /// Runs on a background task and first sets the touched-field id from the dialog's fieldId
        /// argument. Ids [3, 7] store "3,7" and show their labels joined with ", ", while an empty
        /// list stores empty. A faulted task is logged and shown by the continuation, which runs
        /// only on fault.
        /// </summary>
        private void OnRtlSelected(IList<int> ciIds, int fieldId)
        {
            Task.Factory.StartNew(() => {
                _fieldIdOfTouchField = fieldId;
                var visualValues = BuildRtlVisualValue(ciIds);
                var customObjectFormItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
                if (customObjectFormItem is null)
                {
                    return;
                }

                customObjectFormItem.FieldVisibleValues = visualValues;
                customObjectFormItem.FieldVisibleValue = string.Join(", ", visualValues);
                var fieldValue = ciIds.Count == 0
                    ? string.Empty
                    : string.Join(",", ciIds.ToArray());
                customObjectFormItem.FieldValue = fieldValue;

                RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
            }).ContinueWith(t =>
            {
                var ex = t.Exception?.GetBaseException();
                Logger.Error($"OnRtlSelected throws: {ex?.Message} {ex?.StackTrace}", ex);
                ShowErrorMessage?.Invoke(ex?.Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Works in two passes. Ids missing locally are collected and synced in one call with the
        /// packet limit. Then every id gets a label: the first dynamic parameter's value, or the id
        /// text when the record is absent or has none, replaced by the display format when that
        /// yields text. Labels follow the order of the input ids.
        /// </summary>
        private IList<string> BuildRtlVisualValue(IList<int> ciIds)
        {
            var coId = _touchedField.References?.FirstOrDefault()?.CoId ?? 0;
            var result = new List<string>();
            var needSync = new List<int>();
            foreach (var ciId in ciIds)
            {
                var item = _customInstanceController.GetInstanceBy(coId, ciId);
                if (item is null)
                {
                    needSync.Add(ciId);
                }
            }

            if (needSync.Count > 0)
            {
                ShowSpinner?.Invoke(_l10NProvider.GetStringFor("please_wait", "Please wait..."));
                _customInstanceController.SyncInstancesForSync(needSync, coId, GetRecordsLimit());
            }

            foreach (var ciId in ciIds)
            {
                var item = _customInstanceController.GetInstanceBy(coId, ciId);
                var visibleValue = item?.DynamicParams?.Count > 0
                    ? item.DynamicParams?.FirstOrDefault()?.Value
                    : $"{ciId}";

                if (item is not null)
                    visibleValue = RefVisualValueInDisplayFormat(item, visibleValue);

                result.Add(visibleValue);
            }

            return result;
        }

        /// <summary>
        /// Default no-op delegates for properties that have no ActionStub overload. Each one only
        /// logs which delegate ran.
        /// </summary>
        private static void NullAction(int arg1, string arg2, string arg3, bool arg4) => Logger.Debug($"Stub ShowGeoJsonDialog");

        private static void NullAction(FormParams arg1, RelatedItemParams arg2, bool arg3, IList<int> arg4, Action<IList<int>, int> arg5)
            => Logger.Debug($"Stub OpenRtlView OR ShowRtlDialog");

        private static void NullAction(string arg1, string arg2, string arg3) => Logger.Debug($"Stub ShowFormattedTextDialog");

        private static void NullAction(CustomObjectFormItem field, Action<string> action) => Logger.Debug($"Stub ShowConnectorGraphDialog");

        /// <summary>
        /// Called by SetTextValueBy after the value was found among the options. Unlike the
        /// OptionItem overload, it has no unchanged-value check, and the visible text is the
        /// matching leaf's Name.
        /// </summary>
        private void OnOptionsOk(string editableText)
        {
            try
            {
                Logger.Trace($"OnOptionsOk({editableText}) for _fieldIdOfTouchField = {_fieldIdOfTouchField}");
                var formItem = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == _fieldIdOfTouchField);
                if (formItem == null || formItem.FieldType != CustomFieldType.Options)
                {
                    Logger.Error($"OnOptionsOk error");
                    return;
                }

                var callbackOk = ExecuteOnChangeCallbacks?.Invoke(editableText, _fieldIdOfTouchField) ?? true;
                if (!callbackOk)
                {
                    return;
                }

                formItem.FieldVisibleValue = GetVisibleValueForEnum(editableText);
                formItem.FieldValue = editableText;
                RaiseFieldValueChangeEvent(_fieldIdOfTouchField);
                Logger.Trace(editableText);
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex.Message} {ex.StackTrace}", ex);
            }
        }

        /// <summary>
        /// Returns the Name of the first leaf whose Value matches, searching top-level options in
        /// order. Returns empty when the value is empty or unmatched.
        /// </summary>
        private string GetVisibleValueForEnum(string factValue)
        {
            if (string.IsNullOrEmpty(factValue))
            {
                return string.Empty;
            }

            foreach (var item in _touchedField.Options ?? new List<OptionItem>())
            {
                var found = FindSelectedEnumOption(item, factValue);
                if (found != null)
                {
                    return found.Name;
                }
            }

            return string.Empty;
        }
    }
}
