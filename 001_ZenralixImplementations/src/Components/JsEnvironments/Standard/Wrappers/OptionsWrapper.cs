/*
 * Two mutable option records with identical Value, Name and IsVisible properties. Both implement
 * IOptionItemWrapper and carry no behavior of their own.
 */
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class OptionItem : IOptionItemWrapper
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }

    public class OptionItemWrapper : IOptionItemWrapper
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }
}
