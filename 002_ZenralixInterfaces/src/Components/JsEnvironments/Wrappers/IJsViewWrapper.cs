/*
 * Describes a view to script code by its alias, its model alias and a replaceable options
 * dictionary.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
    public interface IJsViewWrapper
    {
        string alias { get; set; }
        string modelAlias { get; set; }
        IDictionary<string, object> options { get; set; }
    }
}
