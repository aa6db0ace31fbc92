/*
 * Implements the option item held in JsFieldData.options: a value, a display name and a visibility
 * flag, all settable.
 */
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.Services.FilterCalculation.Standard.Beans
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class OptionItemWrapper : IOptionItemWrapper
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }
}
