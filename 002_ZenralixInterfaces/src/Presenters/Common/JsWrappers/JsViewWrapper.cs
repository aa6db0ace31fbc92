/*
 * A plain settable view descriptor: view alias, model alias and an optional dictionary of named
 * options.
 */
using System.Collections.Generic;
using System.Dynamic;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.Common.JsWrappers;

public class JsViewWrapper: IJsViewWrapper
{
    public string alias { get; set; }
    public string modelAlias { get; set; }
    public IDictionary<string, object?>? options { get; set; }
}
