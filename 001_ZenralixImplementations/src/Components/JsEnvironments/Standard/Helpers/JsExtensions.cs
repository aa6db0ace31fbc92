using System.Globalization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

public static class JsExtensions {
    /// <summary>
    ///     создает объект для хранения значения полей экземпляра объекта.
    /// </summary>
    /// <param name="wrapper">обертка, сгенерированная JS</param>
    /// <returns>объект для сохранения</returns>
    public static CustomInstanceValueHolder ToCustomInstanceValueHolder(this IJsInstanceWrapper wrapper) {
        // Field order in DynamicParamsValueHolders follows wrapper.fields.
        return new CustomInstanceValueHolder {
            Id = wrapper.instanceId,
            CoId = wrapper.objectId,
            ParentCoId = wrapper.parentObjectId,
            ParentCiId = wrapper.parentInstanceId,
            ParentFieldId = wrapper.parentFieldId,

            DynamicParamsValueHolders = wrapper.fields.Select(ToCustomFieldValueHolder).ToList()
        };
    }


    /// <summary>
    ///     Создает объект для хранения значения поля экземпляра объекта
    /// </summary>
    /// <param name="fieldData">обертка, сгенерированная JS</param>
    /// <returns>объект для сохранения</returns>
    public static CustomFieldValueHolder ToCustomFieldValueHolder(this IJsFieldData fieldData) {
        CustomFieldValueHolder customFieldValueHolder = new() {
            DynParamId = fieldData.id,
            FieldAlias = fieldData.alias,
            FieldType = fieldData.type,
            // На прикладном уровне необходимо нормализовать все даты
            FieldValue = fieldData.type == CustomFieldType.DateTime && fieldData.value is DateTime dateTimeFieldValue
                ? dateTimeFieldValue.ToString("yyyy-MM-dd HH:mm:ss zzz",
                    CultureInfo.GetCultureInfo("en-GB"))
                : $"{fieldData.value}",
            FieldVisibleValue = $"{fieldData.visibleValue}"
        };
        return customFieldValueHolder;
    }
}
