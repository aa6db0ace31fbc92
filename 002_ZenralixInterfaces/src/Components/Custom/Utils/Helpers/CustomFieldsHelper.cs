/*
 * Builds display text for directory records by replacing field aliases written as {{alias}} in a
 * display format with the record's visible values. One overload replaces each placeholder using a
 * CustomInstance's dynamic params. The other splits the format and concatenates literal pieces
 * with values from data attributes, returning empty if any referenced value is missing or
 * translated. Enum values are resolved through nested option trees and localized names from the
 * IL10NProvider, while GetFieldValue returns a field's raw value shaped by its type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Custom.Utils.Helpers
{
    public static class CustomFieldsHelper
    {
        /// <summary>
        /// The lazy capture stops at the first closing braces, so "{{a}}-{{b}}" yields the matches
        /// "a" and "b" rather than one match spanning both.
        /// </summary>
        private const string RefDisplayFormatPattern = @"\{\{(.*?)\}\}";

        /// <summary>
        /// Преобразует формат отображения заменяя все ссылочные поля на значения из экземпляра
        /// </summary>
        /// <param name="fields">Поля для которых нужно найти значения</param>
        /// <param name="instance">Экземпляр элемента cсо ссылочными значениями</param>
        /// <param name="displayFormat">Формат отображения</param>
        /// <param name="l10NProvider">Провайдер сообщений для перевода</param>
        /// <returns>Отформатированный формат отображения</returns>
        public static string RefVisualValueInDisplayFormat(
            IList<ICustomField> fields,
            CustomInstance instance,
            string displayFormat,
            IL10NProvider l10NProvider)
        {
            // With no fields or no brace pair, no substitution is attempted and the result is
            // empty, not the raw format.
            if (fields == null || fields.Count == 0)
                return string.Empty;

            if (string.IsNullOrEmpty(displayFormat) || !displayFormat.Contains("{{") || !displayFormat.Contains("}}"))
                return string.Empty;

            // Each placeholder is replaced on its own and the surrounding literal text is kept, so
            // "{{name}} ({{code}})" with values X and 7 becomes "X (7)".
            return Regex.Replace(displayFormat, RefDisplayFormatPattern,
            match =>
            {
                var alias = match.Groups[1].Value;
                return GetVisualValueFor(alias, fields, instance, l10NProvider);
            });
        }

        /// <summary>
        /// Получить отображаемое значение поля с указанным псевдонимом из экземпляра
        /// </summary>
        /// <param name="alias">Псевдоним поля</param>
        /// <param name="fields">Поля для которых нужно найти значения</param>
        /// <param name="instance">Экземпляр элемента cсо ссылочными значениями</param>
        /// <param name="l10NProvider">Провайдер сообщений для перевода</param>
        /// <returns>Отображаемое значение поля</returns>
        private static string GetVisualValueFor(
            string alias,
            IList<ICustomField> fields,
            CustomInstance instance,
            IL10NProvider l10NProvider)
        {
            // Aliases match case-insensitively, and an unknown alias becomes an empty string in
            // the output.
            var curField = fields
                .FirstOrDefault(x => x.Alias.ToLower().Equals(alias.ToLower()));

            if (curField == null)
                return string.Empty;

            // A null instance or param list yields null here, and so an empty substitution.
            var fact = instance?.DynamicParams?
                .FirstOrDefault(x => x.Id == curField.Id);

            if (fact == null)
                return string.Empty;

            // Для полей типа Enum значение необходимо вычислить
            if (curField.FieldType == CustomFieldType.Enum)
            {
                // instance is not null here because fact was found through it.
                return GetVisibleValueForEnum(
                    curField as ICustomFieldArray,
                    fact.Value,
                    instance.CoId,
                    l10NProvider);
            }

            // Falls back to the default value's name when Value is null; both may be null.
            return fact.Value ?? fact.DefaultValue?.Name;
        }

        /// <summary>
        /// Преобразует формат отображения заменяя все ссылочные поля на значения из списка DataAttribute
        /// </summary>
        /// <param name="customFields">Список полей</param>
        /// <param name="displayFormat">Формат отображения</param>
        /// <param name="dataAttributes">Список DataAttribute</param>
        /// <param name="coId">Id справочника</param>
        /// <param name="l10NProvider">Провайдер сообщений для перевода</param>
        /// <returns>Отформатированный формат отображения</returns>
        public static string RefVisualValueInDisplayFormat(
            IList<ICustomField> customFields,
            string displayFormat,
            IList<DynamicParamDataAttribute> dataAttributes,
            int coId,
            IL10NProvider l10NProvider)
        {
            if (customFields == null || customFields.Count == 0
                || string.IsNullOrEmpty(displayFormat) || !displayFormat.Contains("{{") || !displayFormat.Contains("}}"))
            {
                return string.Empty;
            }

            // Regex.Split keeps the captured group text, so "{{a}} - {{b}}" splits into "", "a", "
            // - ", "b", "" and literals alternate with aliases.
            var split = Regex.Split(displayFormat, RefDisplayFormatPattern);

            if (split.Length == 0)
                return string.Empty;

            var result = string.Empty;

            // Every piece is tried as an alias, so a literal piece that equals a field alias is
            // also replaced.
            foreach (var alias in split)
            {
                var curField = customFields
                    .FirstOrDefault(x => x.Alias.ToLower().Equals(alias.ToLower()));

                if (curField == null)
                {
                    // Pieces matching no field are literal text and are appended unchanged.
                    result += alias;
                    continue;
                }

                // Unlike the field lookup above, attribute aliases are compared case-sensitively
                // against the field's own alias.
                var fact = dataAttributes?
                    .FirstOrDefault(x => x.Alias.Equals(curField.Alias));

                // A single missing attribute empties the whole result rather than leaving a gap.
                if (fact == null)
                    return string.Empty;

                // Для полей типа Enum значение необходимо вычислить
                if (curField.FieldType == CustomFieldType.Enum)
                {
                    result += GetVisibleValueForEnum(
                        curField as ICustomFieldArray,
                        fact.Value,
                        coId,
                        l10NProvider);
                    continue;
                }

                // A translated non-enum value also empties the whole result.
                if (fact.Translated)
                    return string.Empty;

                result += fact.Value;
            }

            return result;
        }

        /// <summary>
        /// Получить отображаемое значение для выбранного элемента
        /// </summary>
        public static string GetVisibleValueForEnum(
            ICustomFieldArray field,
            string factValue,
            int coId,
            IL10NProvider l10NProvider)
        {
            if (field == null || string.IsNullOrEmpty(factValue))
                return string.Empty;

            // Multiselect values are split into several selected ids, and a single value is
            // wrapped in an array so both cases share the query below.
            var selectedArray = field.Multiselect ? factValue.ToStringArray() : new[] { factValue };

            // Every selected value is paired with every top-level option and searched recursively.
            // Each match takes a translated name by its id if one exists, else the option's own
            // Name; selected "2" with options 1 and 2 yields the name of option 2. Translations
            // are fetched and parsed once per matched option.
            var selected = selectedArray
                .SelectMany(factValueItem => field.Options ?? new List<CustomFieldArrayItem>(),
                    (factValueItem, item) => FindSelectedEnumOption(item, factValueItem, field.SubType))
                .Where(selectedItem => selectedItem != null)
                .Select(selectedItem => new
                {
                    selectedItem = selectedItem,
                    options = GetTranslatedOptions(field.Id, coId, l10NProvider)
                })
                .Select(c => c.options.TryGetValue(c.selectedItem.Id, out var name)
                    ? name
                    : (c.selectedItem as CustomFieldArrayItemString)?.Name
                      ?? (c.selectedItem as CustomFieldArrayItemInteger)?.Name)
                .ToArray();

            // Names are joined with a comma and a space, as in "Red, Blue"; with no match the
            // result is an empty string.
            return string.Join(", ", selected);
        }

        /// <summary>
        /// Получить значение поля из экземпляра
        /// </summary>
        public static string GetFieldValue(CustomInstance instanceFull, int fieldId, CustomFieldType fieldType)
        {
            // A null instance or a null params list is treated as empty, so the method returns
            // null.
            var dynamicParams = instanceFull?.DynamicParams ?? new List<CustomDynamicParam>();

            var fact = dynamicParams.FirstOrDefault(x => x.Id == fieldId);

            if (fact == null)
                return null;

            switch (fieldType)
            {
                // For Reference fields with a named default, returns its id as text when it is
                // positive, else null.
                case CustomFieldType.Reference
                    when !string.IsNullOrEmpty(fact.DefaultValue?.Name):
                    return fact.DefaultValue?.Id > 0 ? $"{fact.DefaultValue?.Id}" : null;
                // Boolean text is compared case-insensitively: "True" gives "true", while "yes" or
                // any other text gives "false".
                case CustomFieldType.Boolean
                    when !string.IsNullOrEmpty(fact.Value):
                    return fact.Value.ToLower().Equals("true") ? "true" : "false";
                // ReferenceToList joins the default ids with commas, so ids 3 and 5 give "3,5".
                case CustomFieldType.ReferenceToList when fact.DefaultValues?.Count > 0:
                    return string.Join(",", fact.DefaultValues.Select(x => x.Id).ToArray());
            }

            // All other cases, including guarded cases whose when-conditions are false, return the
            // raw value.
            return fact.Value;
        }

        /// <summary>
        /// Найти выбранный в экземпляре вариант из списка опций
        /// </summary>
        private static CustomFieldArrayItem FindSelectedEnumOption(
            CustomFieldArrayItem item,
            string factValue,
            CustomFieldArrayType fieldSubType)
        {
            // Options can nest: an item with a Body is a group searched depth-first, and the first
            // leaf whose Id equals factValue is returned.
            switch (fieldSubType)
            {
                case CustomFieldArrayType.NumericValue:
                {
                    var enumItem = item as CustomFieldArrayItemInteger;
                    if (enumItem?.Body == null)
                    {
                        // A leaf matches only when its Id string equals factValue exactly.
                        return (enumItem?.Id ?? "").Equals(factValue) ? item : null;
                    }

                    return enumItem.Body
                        .Select(subItem => FindSelectedEnumOption(subItem, factValue, fieldSubType))
                        .FirstOrDefault(found => found != null);
                }
                default:
                {
                    var enumItem = item as CustomFieldArrayItemString;
                    if (enumItem?.Body == null)
                    {
                        // object.Equals compares Id with factValue; an item that is not
                        // CustomFieldArrayItemString casts to null and never matches a non-null
                        // factValue.
                        return Equals(enumItem?.Id, factValue) ? item : null;
                    }

                    return enumItem.Body
                        .Select(subItem => FindSelectedEnumOption(subItem, factValue, fieldSubType))
                        .FirstOrDefault(found => found != null);
                }
            }
        }

        /// <summary>
        /// Получить список переводов
        /// </summary>
        private static Dictionary<string, string> GetTranslatedOptions(
            int fieldId,
            int coId,
            IL10NProvider l10NProvider)
        {
            // Option translations are stored under fields.{fieldId}.values as a JSON object keyed
            // by option id, such as {"2":"Blue"}. Null or empty text gives an empty map, so the
            // options' own names are used.
            var value = l10NProvider.GetStringFor(coId, $"fields.{fieldId}.values", null);
            return !string.IsNullOrEmpty(value)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(value)
                : new Dictionary<string, string>();
        }
    }
}
