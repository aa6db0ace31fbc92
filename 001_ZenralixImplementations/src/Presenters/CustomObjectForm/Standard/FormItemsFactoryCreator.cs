/*
 * Builds per-instance providers that turn a form record's stored dynamic parameters into either
 * stored field values or display text. The outer creator holds the shared services, and each
 * Create or CreateExtended call builds a fresh inner FormItemsFactory and runs Init on it with a
 * CustomInstance before handing it out. Init copies the instance's ids, attachments and parameters
 * into lookup tables that every value method reads. For each field, a switch on the field type
 * picks a per-type helper. Reference-like fields resolve the referenced instance through the
 * instance controller and format it with the field cache and localization provider.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetworkConnectionStatuses = Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.NetworkConnectionStatuses;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard;

/// <summary>
/// Keeps only the services shared by the factories it creates and holds no per-instance state, so
/// one creator can serve any number of instances.
/// </summary>
public class FormItemsFactoryCreator : IFormItemsFactoryCreator
{
    private readonly ICacheLogic _fieldsCache;
    private readonly ICustomInstanceController _customInstanceController;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly IL10NProvider _l10NProvider;

    public FormItemsFactoryCreator(
        ICacheLogic                     fieldsCache,
        ICustomInstanceController       customInstanceController,
        IRemoteSettingsController       remoteSettingsController,
        IInternetConnectionChecker      internetConnectionChecker,
        IL10NProvider                   l10NProvider)
    {
        _fieldsCache              = fieldsCache;
        _customInstanceController = customInstanceController;
        _remoteSettingsController = remoteSettingsController;
        _internetConnectionChecker = internetConnectionChecker;
        _l10NProvider             = l10NProvider;
    }

    #region IFormItemsFactoryCreator Members

    /// <summary>
    /// Returns the extended factory typed as the narrower interface, so both entry points share one
    /// construction path.
    /// </summary>
    public IFormItemsFactory Create(CustomInstance instance) => CreateExtended(instance);    

    public IFormItemsFactoryExtended CreateExtended(CustomInstance instance)
    {
        // A new factory per call keeps one instance's parameter tables from leaking into
        // another's.
        FormItemsFactory itemsFactory = new(_fieldsCache, _customInstanceController, _remoteSettingsController, _internetConnectionChecker, _l10NProvider);
        // Init must run before the factory is returned, because the lookup tables stay null until
        // it does and every value method reads them.
        itemsFactory.Init(instance);
        return itemsFactory;
    }

    #endregion

    #region private class FormItemsFactory
    
    /// <summary>
    /// Answers value and display-text queries for the single CustomInstance passed to Init, using
    /// the services passed in by the creator.
    /// </summary>
    private class FormItemsFactory : IFormItemsFactoryExtended
    {
        /// <summary>
        /// Used with the invariant culture for date-only fields: day, month and year separated by
        /// slashes, whatever the device locale.
        /// </summary>
        private const string ShortDateMask = "dd/MM/yyyy";
        /// <summary>
        /// Used for date-and-time fields: year-month-day followed by 24-hour hours and minutes.
        /// </summary>
        private const string FullDateMaskForVisualValue = "yyyy-MM-dd HH:mm";
        
        /// <summary>
        /// Static, so one logger is shared by every factory instance.
        /// </summary>
        private static readonly IAppLogger     Logger = LoggerFactoryWrapper.GetLogger<FormItemsFactory>();
        private readonly        ICacheLogic    _fieldsCache;
        private readonly        ICustomInstanceController       _customInstanceController;
        private readonly IRemoteSettingsController       _remoteSettingsController;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IL10NProvider _l10NProvider;
        
        /// <summary>
        /// Passed to enum and data-attribute formatting, which need the owning object's id.
        /// </summary>
        private int                 _coId;
        /// <summary>
        /// Together with _parentCiId, used to prefill a reference field that points at the parent
        /// object when the field has no value of its own. Zero on either one turns that prefill
        /// off.
        /// </summary>
        private int                 _parentCoId;
        private int                 _parentCiId;
        private IList<CustomAttachment> _attachments;
        private IList<CustomDynamicParam> _dynamicParams;
        /// <summary>
        /// Holds the first parameter seen for each field id. Missing ids make the value methods
        /// treat the field as unset.
        /// </summary>
        private Dictionary<int, CustomDynamicParam> _dynamicParamsById;
        /// <summary>
        /// Field ids that have at least one non-file attachment. Text signature fields use this set
        /// to decide whether they show as signed.
        /// </summary>
        private HashSet<int> _textAttachmentFieldIds;
        
        #region IFormItemsFactoryExtended Members
        public FormItemsFactory(
            ICacheLogic              fieldsCache,
            ICustomInstanceController            customInstanceController,
            IRemoteSettingsController            remoteSettingsController,
            IInternetConnectionChecker       internetConnectionChecker,
            IL10NProvider                   l10NProvider)
        {
            _fieldsCache              = fieldsCache;
            _customInstanceController = customInstanceController;
            _remoteSettingsController = remoteSettingsController;
            _internetConnectionChecker = internetConnectionChecker;
            _l10NProvider    = l10NProvider;
        }

            /// <summary>
            /// Returns the value as stored or submitted, not display text. When no parameter exists
            /// for the field, most branches give an empty string, but the Reference and
            /// GlobalReference helpers can return null.
            /// </summary>
            public string? GetFormItemValue(ICustomField field)
        {
            _dynamicParamsById.TryGetValue(field.Id, out CustomDynamicParam? dynamicVal);
            return field.FieldType switch
            {
                CustomFieldType.Reference       => GetFormItemValueForReference(field as ICustomFieldReference, dynamicVal),
                CustomFieldType.Text            => dynamicVal?.Value ?? string.Empty,
                CustomFieldType.Boolean         => GetFormItemValueForBoolean(dynamicVal),
                CustomFieldType.Journal         => dynamicVal?.Value ?? string.Empty,
                CustomFieldType.ReferenceToList => GetFormItemValueForReferenceToList(dynamicVal),
                CustomFieldType.GlobalReference => GetFormItemValueForGlobalReference(dynamicVal),
                _                               => dynamicVal?.Value ?? string.Empty
            };
        }

        /// <summary>
        /// Returns the text a user sees for the field. Types not listed fall back to the raw
        /// parameter value or an empty string.
        /// </summary>
        public string? GetFormItemVisibleValue(ICustomField field)
        {
            _dynamicParamsById.TryGetValue(field.Id, out CustomDynamicParam? dynamicVal);
            return field.FieldType switch
            {
                CustomFieldType.Reference         => GetFormItemVisibleValueForReference(field as ICustomFieldReference, dynamicVal),
                CustomFieldType.Text              => GetFormItemVisibleValueForText(field as ICustomFieldText, dynamicVal?.Value ?? string.Empty),
                CustomFieldType.Signature         => GetFormItemVisibleValueForSignature(dynamicVal?.Value),
                CustomFieldType.Boolean           => GetFormItemVisibleValueForBoolean(dynamicVal),
                CustomFieldType.Enum              => GetFormItemVisibleValueForEnum(field as ICustomFieldArray, dynamicVal),
                CustomFieldType.Journal           => GetFormItemVisibleValueForJournal(dynamicVal),
                CustomFieldType.DateTime          => GetFormItemVisibleValueForDateTime(field as ICustomFieldDateTime, dynamicVal),
                CustomFieldType.ReferenceToList   => GetFormItemVisibleValueForReferenceToList(field as ICustomFieldReferenceToList),
                CustomFieldType.GlobalReference   => GetFormItemVisibleValueForGlobalReference(field as ICustomFieldGlobalReference, dynamicVal),
                _ => dynamicVal?.Value ?? string.Empty,
            };
        }

        /// <summary>
        /// Shows "Signed" only when the field is flagged as a signature and a non-file attachment
        /// exists for its id. In every other case the given defaultValue is passed through
        /// unchanged.
        /// </summary>
        public string? GetFormItemVisibleValueForText(ICustomFieldText? field, string defaultValue)
        {
            bool textFieldWithImage = _textAttachmentFieldIds.Contains(field!.Id);
            return field?.IsSignature == true && textFieldWithImage ? "Signed" : defaultValue;
        }
        

        public string? GetFormItemVisibleValueForSignature(string? value) => !value.HasImage() ? "Unsigned" : "Signed";
        /// <summary>
        /// The comparison is case-insensitive, so "TRUE" or "True" both give "Yes" and any other
        /// text gives "No".
        /// </summary>
        public string? GetFormItemVisibleValueForBoolean(string? value) => !value.ToLower().Equals("true") ? "No" : "Yes";
        public string? GetFormItemVisibleValueForEnum(ICustomFieldArray? field, string? value) =>
            CustomFieldsHelper.GetVisibleValueForEnum(field, value, _coId, _l10NProvider);
        public string? GetFormItemVisibleValueForJournal(CustomDynamicParam? dynamicVal, string defaultValue) => dynamicVal?.Value ?? defaultValue;
        /// <summary>
        /// Parses the stored text, then formats it as date-only or date-and-time according to the
        /// field's OnlyDate flag.
        /// </summary>
        public string? GetFormItemVisibleValueForDateTime(ICustomFieldDateTime? field, string? value)
        {
            try
            {
                DateTime dt = value.ToDateTime();
                return field!.OnlyDate ? dt.ToString(ShortDateMask, CultureInfo.InvariantCulture) : dt.ToString(FullDateMaskForVisualValue, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // On a parse or format failure the error is logged and the raw stored text is
                // returned, so the form still shows something.
                Logger.Error($"GetFormItemVisibleValueForDateTime throw {e.Message} {e.StackTrace} for '{value}'", e);
                return value;
            }
        }

        /// <summary>
        /// Produces one display name per referenced item, and only for reference-to-list fields.
        /// Any other field type gets an empty list.
        /// </summary>
        public IList<string> GetFormItemVisibleValues(ICustomField field)
        {
            if (field.FieldType != CustomFieldType.ReferenceToList)
                return new List<string>();

            ICustomFieldReferenceToList? rtlField = field as ICustomFieldReferenceToList;

            _dynamicParamsById.TryGetValue(field.Id, out CustomDynamicParam? dynamicVal);
            // Default values take precedence over the stored Value.
            if(dynamicVal is {DefaultValues.Count: > 0})
            {
                return GetDefaultValuesNames(rtlField!, dynamicVal);
            }
            // For a stored value that yields ids 3 and 7, each id is looked up in the field's
            // referenced object and formatted. An id whose instance can't be found shows as its
            // own number, "3" or "7".
            int[] refIds = dynamicVal?.Value?.ToNumericArray() ?? Array.Empty<int>();
            return refIds.Length != 0
                    ? refIds.Select(it => RefVisualValueInDisplayFormat(GetInstanceBy(rtlField?.ReferenceCoId ?? 0, it), rtlField?.DisplayFormat, $"{it}")).ToList()
                    : new List<string>();
        }

        /// <summary>
        /// Formats a default reference value from its data attributes, using the referenced
        /// object's cached fields and the field's display format.
        /// </summary>
        public string GetDefaultValueName(ICustomFieldReferenceData referenceField, CustomDynamicParam? dynParam)
        {
            // Without data attributes, or without a reference field, this falls back to the
            // default value's plain Name, or an empty string.
            if (dynParam?.DefaultValueData == null || dynParam.DefaultValueData.Count == 0 || referenceField == null)
                return dynParam?.DefaultValue?.Name ?? string.Empty;
            IList<ICustomField> customFields = _fieldsCache.GetFieldsBy(referenceField.ReferenceCoId);
            string result = RefVisualValueInDisplayFormat(customFields, referenceField.DisplayFormat, dynParam.DefaultValueData);
            // An empty formatted result also falls back to the plain Name.
            return result.Length <= 0 ? dynParam.DefaultValue!.Name ?? string.Empty : result;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Must be called once before any other member. Without it, the value methods fail on null
        /// tables.
        /// </summary>
        public void Init(CustomInstance instance)
        {
            _coId           = instance.CoId;
            _parentCoId     = instance.ParentCoId;
            _parentCiId     = instance.ParentCiId;
            _attachments    = instance.Attachments;
            _dynamicParams  = instance.DynamicParams;
            // Grouping by id and keeping the first entry lets ToDictionary succeed when the
            // instance holds duplicate ids. Later duplicates are ignored.
            _dynamicParamsById = _dynamicParams.GroupBy(x => x.Id).ToDictionary(g => g.Key, g => g.First());
            // Only attachments that are not file fields are collected, matching the text-signature
            // check in GetFormItemVisibleValueForText.
            _textAttachmentFieldIds = new(_attachments.Where(a => !a.IsFileField).Select(a => a.FieldId));
        }
        
        /// <summary>
        /// Priority order: a default value's id, then the parent instance id, then the raw stored
        /// value.
        /// </summary>
        private string? GetFormItemValueForReference(ICustomFieldReference? field, CustomDynamicParam? dynamicVal)
        {
            if(dynamicVal?.DefaultValue != null)
                return dynamicVal.DefaultValue.Id.ToString();
            // Example: with _parentCoId 12, _parentCiId 40 and a field referencing object 12 that
            // has no value, this returns "40".
            if (string.IsNullOrEmpty(dynamicVal?.Value) && _parentCoId != 0 && _parentCiId != 0 && field?.ReferenceCoId == _parentCoId)
                return _parentCiId.ToString();
            
            return dynamicVal?.Value;
        }
        
        /// <summary>
        /// An empty or missing value stays empty, so an unset field differs from an explicit false.
        /// Any text other than "true" (case-insensitive) becomes "false".
        /// </summary>
        private string GetFormItemValueForBoolean(CustomDynamicParam? dynamicVal)
        {
            if (string.IsNullOrEmpty(dynamicVal?.Value))
                return string.Empty;
            return !dynamicVal.Value.ToLower().Equals("true") ? "false" : "true";
        }

        private string GetFormItemValueForReferenceToList(CustomDynamicParam? dynamicVal)
        {
            if(dynamicVal is {DefaultValues.Count:>0})
            {
                // Default item ids are joined without spaces, so ids 5 and 9 give "5,9".
                return string.Join(",", dynamicVal.DefaultValues!.Select(x => x.Id).ToArray());
            }
            return dynamicVal?.Value ?? string.Empty;
        }

        /// <summary>
        /// A default value is written as compact JSON holding its object id and instance id.
        /// Otherwise the stored text is returned as is.
        /// </summary>
        private string? GetFormItemValueForGlobalReference(CustomDynamicParam? dynamicVal)
        {
            if (dynamicVal?.DefaultValue != null)
            {
                return JsonConvert.SerializeObject(new GlobalReferenceValue(dynamicVal.DefaultValue.CoId, dynamicVal.DefaultValue.Id), Formatting.None);
            }
            return dynamicVal?.Value;
        }

        /// <summary>
        /// Builds the display text for a single reference, tracking the id (resultId) and the shown
        /// text (result) separately.
        /// </summary>
        private string? GetFormItemVisibleValueForReference(ICustomFieldReference? field, CustomDynamicParam?  dynamicVal)
        {
            // Both start as the raw value, so the later resultId == result check can tell when no
            // formatting has replaced the id yet.
            string? result   = dynamicVal?.Value ?? string.Empty;
            string? resultId = dynamicVal?.Value ?? string.Empty;
            if (dynamicVal?.DefaultValue != null)
            {
                result =  GetDefaultValueName(field!, dynamicVal);
                resultId = dynamicVal.DefaultValue.Id.ToString();
            }
            else if (!string.IsNullOrEmpty(dynamicVal?.Value))
            {
                // try get instance visible value by instance identifier
                if(dynamicVal.Value?.IsDigitsOnly() == true)
                {
                    var coId = field?.ReferenceCoId ?? 0;
                    CustomInstance? instance = GetInstanceBy(coId, dynamicVal.Value?.ToNumeric() ?? 0);
                    result = RefVisualValueInDisplayFormat(instance, field?.DisplayFormat, resultId);
                }
            }

            
            // When nothing gave an id and the field points at the parent object, the parent
            // instance is shown, as in GetFormItemValueForReference.
            if (string.IsNullOrEmpty(resultId) && _parentCoId != 0 && _parentCiId != 0 && field?.ReferenceCoId == _parentCoId)
            {
                resultId = _parentCiId.ToString();
                result   = RefVisualValueInDisplayFormat(GetInstanceBy(_parentCoId, _parentCiId), field.DisplayFormat, _parentCiId.ToString());
            }

            // If the shown text is still the bare id, one more lookup and format is tried. Any
            // exception is logged and leaves the current result in place.
            if (!string.IsNullOrEmpty(resultId) && resultId == result)
            {
                // try get instance visible value by instance identifier
                try
                {
                    CustomInstance? instance = GetInstanceBy(field?.ReferenceCoId ?? 0, dynamicVal?.DefaultValue?.Id ?? 0);
                    result = RefVisualValueInDisplayFormat(instance, field?.DisplayFormat, resultId);
                }
                catch (Exception e)
                {
                    Logger.Error($"GetFormItemVisibleValueForReference throw {e.Message} {e.StackTrace}", e);
                }
            }

            return result;
        }

        private string? GetFormItemVisibleValueForBoolean(CustomDynamicParam? dynamicVal)
        {
            // Empty values stay empty instead of being shown as "No".
            return string.IsNullOrEmpty(dynamicVal?.Value) ? string.Empty : GetFormItemVisibleValueForBoolean(dynamicVal.Value);
        }

        private string? GetFormItemVisibleValueForEnum(ICustomFieldArray? field, CustomDynamicParam? dynamicVal)
        {
            // A missing parameter gives an empty string. A present one is passed on, even if its
            // Value is null.
            if (dynamicVal == null) 
                return string.Empty;

            return GetFormItemVisibleValueForEnum(field, dynamicVal.Value);
        }

        /// <summary>
        /// A non-empty journal value is shown as is. Otherwise the public overload is called with
        /// that same empty or null value.
        /// </summary>
        private string? GetFormItemVisibleValueForJournal(CustomDynamicParam? dynamicVal)
        {
            if (!string.IsNullOrEmpty(dynamicVal?.Value))
            {
                return dynamicVal.Value;
            }

            return GetFormItemVisibleValueForJournal(dynamicVal, dynamicVal?.Value);
        }

        private string? GetFormItemVisibleValueForDateTime(ICustomFieldDateTime? field, CustomDynamicParam? dynamicVal)
        {
            // Empty values skip parsing, so they are neither logged as errors nor shown as raw
            // text.
            if (string.IsNullOrEmpty(dynamicVal?.Value))
                return string.Empty;
        
            return GetFormItemVisibleValueForDateTime(field!, dynamicVal.Value);
        }

        private string GetFormItemVisibleValueForReferenceToList(ICustomFieldReferenceToList? field)
        {
            var result =  GetFormItemVisibleValues(field!);
            // Joins the names with comma and space, so "A" and "B" give "A, B".
            return string.Join(", ", result);
        }

        /// <summary>
        /// A global reference can point at any of several objects, so the matching reference setup
        /// (object id and display format) is found per value.
        /// </summary>
        private string GetFormItemVisibleValueForGlobalReference(ICustomFieldGlobalReference? field, CustomDynamicParam? dynamicVal)
        {
            string result   = dynamicVal?.Value ?? string.Empty;
            string resultId = dynamicVal?.Value ?? string.Empty;
            // Starts at -1 so the parent prefill below only applies once a value has named an
            // object.
            int    coId     = -1;
            var    displayFormat = string.Empty;

            if (dynamicVal?.DefaultValue != null)
            {
                
                // Picks the field's reference configuration whose object matches the default
                // value's object. Without a match, the default value's plain Name is shown.
                var reference = field!.References.FirstOrDefault(x => x.ReferenceCoId == dynamicVal!.DefaultValue!.CoId);
                coId = reference?.ReferenceCoId ?? -1;
                displayFormat = reference?.DisplayFormat ?? string.Empty;
                result =  reference != null ? GetDefaultValueName(reference, dynamicVal) : dynamicVal.DefaultValue.Name;
                resultId = dynamicVal.DefaultValue.Id.ToString();
            }
            else if (!string.IsNullOrEmpty(dynamicVal?.Value))
            {
                // The stored value is JSON with Model as the object id and Id as the instance id,
                // the same shape GetFormItemValueForGlobalReference writes.
                GlobalReferenceValue? globalRefValue = JsonConvert.DeserializeObject<GlobalReferenceValue>(dynamicVal.Value!);
                if (globalRefValue != null)
                {
                    var reference = field!.References.FirstOrDefault(x => x.ReferenceCoId == globalRefValue.Model);
                    // If the field has no configuration for Model, the object id still comes from
                    // Model, and the display format stays empty.
                    coId = reference?.ReferenceCoId ?? globalRefValue.Model;
                    displayFormat = reference?.DisplayFormat ?? string.Empty;
                    result = RefVisualValueInDisplayFormat(GetInstanceBy(globalRefValue.Model, globalRefValue.Id),
                                                           reference?.DisplayFormat, resultId);
                }
            }

            if (string.IsNullOrEmpty(resultId) && _parentCoId != 0 && _parentCiId != 0 && coId == _parentCoId)
            {
                resultId = _parentCiId.ToString();
                result   = RefVisualValueInDisplayFormat(GetInstanceBy(_parentCoId, _parentCiId), displayFormat, _parentCiId.ToString());
            }

            if (!string.IsNullOrEmpty(resultId) && resultId == result)
            {
                // try get instance visible value by instance identifier
                try
                {
                    result = RefVisualValueInDisplayFormat(GetInstanceBy(coId, dynamicVal?.DefaultValue?.Id ?? 0), displayFormat, resultId);
                }
                catch (Exception e)
                {
                    Logger.Error($"GetFormItemVisibleValueForGlobalReference throw {e.Message} {e.StackTrace}", e);
                }
            }

            // An empty display text falls back to the id, so the user sees at least the
            // identifier.
            return !string.IsNullOrEmpty(result) ? result : resultId;
        }
        
        /// <summary>
        /// Checks local data first. It requests a sync only when the instance is missing, ciId is
        /// positive and the connection is not offline, and after a successful sync it reads the
        /// local data again. Example: ciId 0 gives a local lookup only.
        /// </summary>
        private CustomInstance? GetInstanceBy(int coId, int ciId)
        {
            CustomInstance? customInstance = _customInstanceController.GetInstanceBy(coId, ciId);
            return customInstance != null || ciId <= 0 || IsOffline ? 
                       customInstance : 
                       SyncInstanceForSync(coId, ciId).Status == Statuses.ResourceAccess.Success ? _customInstanceController.GetInstanceBy(coId, ciId) : customInstance;
        }
        
        private bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;
        private ResourceOperationResult SyncInstanceForSync(int coId, int ciId) => 
             _customInstanceController.SyncInstancesForSync(ciId.ToList(), coId, GetRecordsLimit());
        
        /// <summary>
        /// Batch size for that sync request, taken from remote settings. It falls back to 15 when
        /// the settings or the value are null.
        /// </summary>
        private int GetRecordsLimit() => _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

        /// <summary>
        /// A null instance or an empty formatted result both fall back to the caller's visualValue,
        /// or an empty string when that is null.
        /// </summary>
        private string RefVisualValueInDisplayFormat(CustomInstance? instance, string? displayFormat, string? visualValue)
        {
            if (instance == null)
                return visualValue ?? "";

            string result = CustomFieldsHelper.RefVisualValueInDisplayFormat(_fieldsCache.GetFieldsBy(instance.CoId), instance, displayFormat, _l10NProvider);
            return result.Length <= 0 ? visualValue ?? "" : result;
        }

        /// <summary>
        /// Formats each default item from its data attributes and drops empty results.
        /// </summary>
        private IList<string> GetDefaultValuesNames(ICustomFieldReferenceToList rtlField,CustomDynamicParam dynParam)
        {
            if (dynParam?.DefaultValuesData == null || dynParam.DefaultValuesData.Count == 0 || rtlField == null)
                return dynParam?.DefaultValues?.Select(x => x.Name)?.ToList() ?? new List<string>();

            IList<ICustomField> customFields = _fieldsCache.GetFieldsBy(rtlField.ReferenceCoId);
            List<string> itemValues = dynParam.DefaultValuesData
                .Select(attr => RefVisualValueInDisplayFormat(customFields, rtlField.DisplayFormat, attr))
                .Where(v=>!string.IsNullOrEmpty(v))
                .ToList();
            // If every formatted entry came out empty, the plain default names are used instead.
            if (itemValues.Count <= 0)
                return dynParam.DefaultValues.Select(x => x.Name).ToList();
            return itemValues;
        }

        /// <summary>
        /// Formats data attributes, not an instance, and passes this form's object id to the
        /// helper.
        /// </summary>
        private string RefVisualValueInDisplayFormat(IList<ICustomField> customFields, string? displayFormat, IList<DynamicParamDataAttribute> dataAttributes) => 
            CustomFieldsHelper.RefVisualValueInDisplayFormat(customFields, displayFormat, dataAttributes, _coId, _l10NProvider);

        #endregion

    }


    #endregion
}
