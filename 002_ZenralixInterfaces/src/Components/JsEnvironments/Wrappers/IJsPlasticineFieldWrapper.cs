/*
 * Extends the JS field wrapper with calls to set, remove and restore array values, and to get or
 * replace field options.
 */
namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
    public interface IJsPlasticineFieldWrapper : IJsFieldWrapper
    {
        void setArrayValues(object[] ids);
        void removeArrayValues(object ids);
        void restoreArrayValues();
        void setOptions(object fieldOptions);
        object getOptions();
    }
}
