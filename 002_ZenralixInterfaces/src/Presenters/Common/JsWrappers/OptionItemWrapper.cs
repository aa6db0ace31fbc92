/*
 * A plain option entry with a value, a display name and a visibility flag.
 */
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.Common.JsWrappers;

public class OptionItemWrapper: IOptionItemWrapper
{
    public string? Value { get; set; }
    public string? Name { get; set; }
    public bool IsVisible { get; set; }
}
