/*
 * Turns a custom instance's stored field values into field data for a JavaScript environment, with
 * a raw value and a display value for each field, then works out each field's required, visible
 * and enabled state. CalculateJsData converts values by field type and may load the parent
 * instance through the instance controller. PrepareJsEnvironment is called afterwards with that
 * data. It builds an environment for the instance, loads the data into it, evaluates the state
 * scripts against it, and loads the updated data again. Failures are logged per field instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers
{
    public class PrepareJsHelper : IPrepareJsHelper
    {
        /// <summary>
        /// Display formats for date fields, applied with the invariant culture: date only, or date
        /// plus hours and minutes.
        /// </summary>
        private const string ShortDateMask = "yyyy-MM-dd";
        private const string FullDateMaskForVisualValue = "yyyy-MM-dd HH:mm";

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<PrepareJsHelper>();

        private readonly IL10NProvider _l10NProvider;
        private readonly ICustomInstanceController _instanceController;
        private readonly ICustomFieldController _fieldController;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;

        public PrepareJsHelper(IL10NProvider l10NProvider, ICustomInstanceController instanceController,
            ICustomFieldController fieldController, IJsEnvironmentBuilder jsEnvironmentBuilder)
        {
            _l10NProvider = l10NProvider;
            _instanceController = instanceController;
            _fieldController = fieldController;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
        }

        /// <summary>
        /// Returns one entry per field that converts without throwing, in the order of fields.
        /// visibleValue holds display text and value holds the raw value, so the two can differ in
        /// both content and type.
        /// </summary>
        public IList<IJsFieldData> CalculateJsData(CustomInstance instance, IEnumerable<ICustomField> fields)
        {
            var jsFieldData = new List<IJsFieldData>();
            foreach (var field in fields)
            {
                try
                {
                    // Null when the instance stores nothing for this field. Every case below
                    // handles that with null-conditional access.
                    var instFieldValue = instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
                    var jsDataAttachments = CreateJsDataAttachments(instance.Attachments, field.Id);

                    // Both start as the stored value, or an empty string when there is none. Each
                    // case below may replace one or both; field types without a case keep these
                    // values.
                    object value = instFieldValue?.Value ?? string.Empty;
                    object fieldValue = instFieldValue?.Value ?? string.Empty;

                    switch (field.FieldType)
                    {
                        case CustomFieldType.Reference:
                            // A resolved reference shows its Name and keeps its Id as the raw
                            // value.
                            if (instFieldValue?.DefaultValue != null)
                            {
                                value = instFieldValue.DefaultValue.Name ?? string.Empty;
                                fieldValue = instFieldValue.DefaultValue.Id;
                            }
                            // The parent lookup runs for every Reference field, before the
                            // emptiness check, whenever both parent ids are non-zero.
                            var parent = GetParent(instance);
                            if (String.IsNullOrEmpty($"{fieldValue}") && parent != null)
                            {
                                // Only a field that points at the parent's custom object is filled
                                // from the parent. Its raw value becomes the parent instance id
                                // and its display text follows the field's display format.
                                if ((field as ICustomFieldReference)?.ReferenceCoId == instance.ParentCoId)
                                {
                                    fieldValue = instance.ParentCiId;
                                    value = CustomFieldsHelper.RefVisualValueInDisplayFormat(
                                        _fieldController.GetCustomFields(parent.CoId),
                                        parent,
                                        (field as ICustomFieldReference)?.DisplayFormat,
                                        _l10NProvider);
                                    // If the display format gives nothing, the parent instance id
                                    // is shown as plain text.
                                    if (String.IsNullOrEmpty($"{value}"))
                                    {
                                        value = $"{instance.ParentCiId}";
                                    }
                                }
                            } 
                            break;
                        case CustomFieldType.String:
                            // A signature field that has at least one attachment shows "Signed" in
                            // both values, replacing the stored text.
                            if ((field as ICustomFieldText)?.IsSignature == true && jsDataAttachments is { Count: > 0 })
                            {
                                fieldValue = "Signed";
                                value = "Signed";
                            }
                            break;
                        case CustomFieldType.Bool:
                            // An empty stored value stays an empty string rather than false.
                            // Otherwise the match is case-insensitive: "TRUE" becomes true/"Yes",
                            // while "1" or "yes" become false/"No".
                            if (!String.IsNullOrEmpty($"{fieldValue}"))
                            {
                                if ($"{fieldValue}".ToLower().Equals("true"))
                                {
                                    fieldValue = true;
                                    value = "Yes";
                                }
                                else
                                {
                                    fieldValue = false;
                                    value = "No";
                                }
                            }
                            break;
                        case CustomFieldType.Array:
                            if (instFieldValue != null)
                            {
                                // Display text comes from the option names, and the raw value
                                // stays as stored. For multiselect fields the stored value is
                                // split and the names are joined with commas. An id with no
                                // matching option gives an empty name, so ids "1,9" where only 1
                                // is named "A" show as "A,".
                                if (field is ICustomFieldArray { SubType: CustomFieldArrayType.Integer })
                                {
                                    value = (field as ICustomFieldArray).Multiselect
                                        ? string.Join(",", instFieldValue.Value.ToStringArray().Select(x => (GetEnumVisibleValue<int>(field, x))))
                                        : GetEnumVisibleValue<int>(field, instFieldValue.Value);
                                }
                                else
                                {
                                    value = (field as ICustomFieldArray).Multiselect
                                        ? string.Join(",", instFieldValue.Value.ToStringArray().Select(x => (GetEnumVisibleValue<string>(field, x))))
                                        : GetEnumVisibleValue<string>(field, instFieldValue.Value);
                                }
                            }
                            // With no stored value, the default value's Text becomes the display
                            // value.
                            if (String.IsNullOrEmpty($"{fieldValue}"))
                            {
                                if (instFieldValue?.Value == null)
                                {
                                    if (instFieldValue?.DefaultValue != null)
                                    {
                                        value = instFieldValue.DefaultValue.Text;
                                    }
                                }
                            }
                            break;
                        case CustomFieldType.DateTime:
                            if (!String.IsNullOrEmpty($"{fieldValue}"))
                            {
                                try
                                {
                                    // On success the raw value becomes a DateTime object instead
                                    // of text.
                                    var convertedDate = $"{fieldValue}".ToDateTime();
                                    fieldValue = convertedDate;
                                    value = (field as ICustomFieldDateTime)?.OnlyDate == true
                                        ? convertedDate.ToString(ShortDateMask, CultureInfo.InvariantCulture)
                                        : convertedDate.ToString(FullDateMaskForVisualValue, CultureInfo.InvariantCulture);
                                }
                                catch (Exception e)
                                {
                                    Logger.Error("CalculateJsData DateTime type throw " + e.Message + " " + e.StackTrace + " for '" + value + "'", e);
                                }
                            } 
                            break;
                        case CustomFieldType.StringCollection:
                            if (instFieldValue != null)
                            {
                                // When there are default values, both values become parallel
                                // arrays: names for display and ids as raw values. Otherwise the
                                // stored value is kept.
                                if (instFieldValue.DefaultValues?.Count > 0)
                                {
                                    value = instFieldValue.DefaultValues.Select(x => x.Name).ToArray();
                                    fieldValue = instFieldValue.DefaultValues.Select(x => x.Id).ToArray();
                                }
                            }
                            break;
                    }

                    // The label is looked up under the key "fields.{id}.name" for the instance's
                    // custom object, with the field's own name as the fallback. multiselect is
                    // false for every non-array field.
                    jsFieldData.Add(new JsFieldData
                    {
                        name = _l10NProvider.GetStringFor(instance.CoId, $"fields.{field.Id}.name", field.Name),
                        visibleValue = value,
                        coId = instance.CoId,
                        id = field.Id,
                        alias = field.Alias,
                        type = field.FieldType,
                        subType = CalculateSubType(field),
                        value = fieldValue,
                        attachments = jsDataAttachments?.ToArray(),
                        options = ConstructOptions(field).ToArray(),
                        fieldOptions = field.FieldOptions,
                        multiselect = (field as ICustomFieldArray)?.Multiselect ?? false
                    });
                }
                catch (Exception e)
                {
                    Logger.Error("CalculateJsData throw " + e.Message + " " + e.StackTrace, e);
                }
            }

            return jsFieldData;
        }

        /// <summary>
        /// jsData is replaced by reference with the list returned by CalculatesFormItemsStates,
        /// which is the same list with its state flags filled in.
        /// </summary>
        public IJsEnvironment PrepareJsEnvironment(
            CustomInstance ci,
            IList<ICustomField> fields,
            ref IList<IJsFieldData> jsData)
        {
            var builderConfiguration = _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(ci.CoId)
                .SetCreatedViewId(ci.CreatedViewId);
            
            var js = _jsEnvironmentBuilder.Build(builderConfiguration);
            // The instance data must be loaded first, so that the state scripts evaluated in the
            // next step can read the field values.
            SetInstanceToJsEnvironment(js, ci.CoId, ci.Id, ci.ParentCoId, ci.ParentCiId, jsData.ToArray());
            jsData = CalculatesFormItemsStates(js, jsData, fields);
            // Loads the data a second time so the environment holds the entries with their
            // computed states.
            SetInstanceToJsEnvironment(js, ci.CoId, ci.Id, ci.ParentCoId, ci.ParentCiId, jsData.ToArray());

            return js;
        }
        
        /// <summary>
        /// Collects the file names of this field's attachments, skipping those flagged as
        /// file-field attachments. The result is a list and never null, and is empty when nothing
        /// matches.
        /// </summary>
        private static IList<string> CreateJsDataAttachments(IEnumerable<CustomAttachment> attachments, int fieldId) =>
            attachments.Where(attachment => fieldId == attachment.FieldId && !attachment.IsFileField)
                .Select(x => x.FileName)
                .ToList();
        
        private CustomInstance GetParent(CustomInstance instance)
        {
            // A zero in either parent id means there is no parent, so no lookup is made.
            if (instance.ParentCoId == 0 || instance.ParentCiId == 0)
            {
                return null;
            }
            return _instanceController.GetInstanceBy(instance.ParentCoId, instance.ParentCiId);
        }

        /// <summary>
        /// Gives the boxed subtype for array, integer and float fields and the display type for
        /// boolean fields. Any other type, or a field that does not implement the matching
        /// interface, gives null.
        /// </summary>
        private static object CalculateSubType(ICustomField field) =>
            field.FieldType switch
            {
                CustomFieldType.Array => (field as ICustomFieldArray)?.SubType,
                CustomFieldType.Int => (field as ICustomFieldInteger)?.SubType,
                CustomFieldType.Float => (field as ICustomFieldFloat)?.SubType,
                CustomFieldType.Bool => (field as ICustomFieldBoolean)?.DisplayType,
                _ => null
            };
        
        /// <summary>
        /// Only array fields with an options collection produce items. Every other field gets an
        /// empty list.
        /// </summary>
        private static IEnumerable<IOptionItemWrapper> ConstructOptions(ICustomField field)
        {
            var optionItems = new List<IOptionItemWrapper>();
            if (field.FieldType != CustomFieldType.Array)
            {
                return optionItems;
            }
            if ((field as ICustomFieldArray) is not { } tmpField)
            {
                return optionItems;
            }

            var fieldOptions = tmpField.Options;
            if (fieldOptions == null)
            {
                return optionItems;
            }

            // Every option is marked visible. Its value is the string Id for string-subtype arrays
            // and the integer Id as text otherwise. It is null when the option's class does not
            // match that subtype.
            fieldOptions.ToList().ForEach(item => optionItems.Add(new OptionItemWrapper
            {
                Name = item.Name,
                Value = (field as ICustomFieldArray)?.SubType == CustomFieldArrayType.String
                    ? (item as CustomFieldArrayItemString)?.Id
                    : (item as CustomFieldArrayItemInteger)?.Id.ToString(),
                IsVisible = true
            }));

            return optionItems;
        }

        /// <summary>
        /// The parent ids are passed both with the instance and separately through SetParent.
        /// </summary>
        private static void SetInstanceToJsEnvironment(IJsEnvironment js, int coId, int ciId, int parentCoId, int parentCiId, IEnumerable<IJsFieldData> fieldWrappers)
        {
            js.SetInstance(coId, ciId, parentCoId, parentCiId, fieldWrappers.ToArray());
            js.SetParent(parentCoId, parentCiId);
        }

        /// <summary>
        /// Updates the items in place and returns the same list. An item with no matching field
        /// keeps its current flags.
        /// </summary>
        private static IList<IJsFieldData> CalculatesFormItemsStates(IJsEnvironment js,
            IList<IJsFieldData> jsFieldData, IList<ICustomField> fields)
        {
            foreach (var item in jsFieldData)
            {
                try
                {
                    // Matches an entry back to its field definition by id, because the scripts
                    // live on the field.
                    var field = fields.FirstOrDefault(x => x.Id == item.id);
                    if (field is null)
                    {
                        continue;
                    }

                    // If one of these calls throws, the flags after it keep their previous values,
                    // and the error is logged without stopping the loop.
                    item.isRequired = CalculatesRequired(js, field, item.requiredScript);
                    item.isVisible = CalculatesVisible(js, field, item.visibleScript);
                    item.isEnabled = CalculatesEnabled(js, field, item.enabledScript);
                }
                catch (Exception e)
                {
                    Logger.Error("CalculatesFormItemsStates throw " + e.Message + " " + e.StackTrace, e);
                }
            }

            return jsFieldData;
        }

        /// <summary>
        /// An exact, case-sensitive "true" or "false" on the entry skips script evaluation.
        /// Anything else, including null or "True", runs the field's required script in the
        /// environment.
        /// </summary>
        private static bool CalculatesRequired(IJsEnvironment js, ICustomField field, string requiredScript)
        {
            if ((requiredScript ?? "").Equals("true"))
            {
                return true;
            }
            if ((requiredScript ?? "").Equals("false"))
            {
                return false;
            }
            return js.CalculateFunction(field.RequiredScript);
        }
        
        /// <summary>
        /// Same shortcut as for required. The field's hidden script is evaluated and its result
        /// inverted, so a script returning true makes the field invisible.
        /// </summary>
        private static bool CalculatesVisible(IJsEnvironment js, ICustomField field, string visibleScript)
        {
            if ((visibleScript ?? "").Equals("true"))
            {
                return true;
            }
            if ((visibleScript ?? "").Equals("false"))
            {
                return false;
            }
            return !js.CalculateFunction(field.HiddenScript);
        }

        /// <summary>
        /// Same shortcut again. The read-only script result is inverted, so true from the script
        /// disables the field.
        /// </summary>
        private static bool CalculatesEnabled(IJsEnvironment js, ICustomField field, string enabledScript)
        {
            if ((enabledScript ?? "").Equals("true"))
            {
                return true;
            }
            if ((enabledScript ?? "").Equals("false"))
            {
                return false;
            }
            return !js.CalculateFunction(field.ReadOnlyScript);
        }
        
        /// <summary>
        /// Returns the Name of the first option that is a CustomFieldArrayItemType&lt;T&gt; with a
        /// matching Id. It returns an empty string when the field is not an array, has no options,
        /// or nothing matches.
        /// </summary>
        private static string GetEnumVisibleValue<T>(ICustomField field, string value)
        {
            var options = (field as ICustomFieldArray)?.Options;
            return options?.FirstOrDefault(x => (x as CustomFieldArrayItemType<T>)?.Id == value)?.Name ?? string.Empty;
        }
    }
}
