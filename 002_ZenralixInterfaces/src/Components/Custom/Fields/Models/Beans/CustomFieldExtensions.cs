using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans
{
    public static class CustomFieldExtensions
    {
        public static int GetMaxLength(this ICustomField customField)
        {
            // Both tests must pass, so a null field, or one that implements ICustomFieldText but
            // whose FieldType is not Text, yields -1.
            if (customField is ICustomFieldText customFieldText && customField.FieldType == CustomFieldType.Text)
                return customFieldText.MaxLength;

            return -1;
        }

        public static string? GetMinValue(this ICustomField customField)
        {
            // The null-conditional turns a null field into a null switch value, which matches no
            // case and reaches the final return null. An Integer field with MinValue 5 returns
            // "5".
            switch (customField?.FieldType)
            {
                case CustomFieldType.Float:
                    if (customField is not ICustomFieldFloat customFieldFloat) return null;
                    if (customFieldFloat.MinValue == null) return null;
                    return customFieldFloat.MinValue.Value.ToDoubleString();
                case CustomFieldType.Integer:
                    if (customField is not ICustomFieldInteger customFieldInt) return null;
                    if (customFieldInt.MinValue == null) return null;
                    return customFieldInt.MinValue.Value.ToString();
            }

            return null;
        }
        
        public static string? GetMaxValue(this ICustomField customField)
        {
            switch (customField?.FieldType)
            {
                case CustomFieldType.Float:
                    if (customField is not ICustomFieldFloat customFieldFloat) return null;
                    if (customFieldFloat.MaxValue == null) return null;
                    return customFieldFloat.MaxValue.Value.ToDoubleString();
                case CustomFieldType.Integer:
                    if (customField is not ICustomFieldInteger customFieldInt) return null;
                    if (customFieldInt.MaxValue == null) return null;
                    return customFieldInt.MaxValue.Value.ToString();
            }

            return null;
        }
    }
}
