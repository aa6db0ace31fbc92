/*
 * A dynamic param counts as empty only when its Value is null or "" and both DefaultValue and
 * DefaultValues are null.
 */
using System;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Extensions;

public static class DynamicParamsExtensions
{
    public static bool IsNullOrEmpty(this CustomDynamicParam dynParam)
    {
        return String.IsNullOrEmpty(dynParam.Value) && dynParam.DefaultValue == null && dynParam.DefaultValues == null;
    }
}
