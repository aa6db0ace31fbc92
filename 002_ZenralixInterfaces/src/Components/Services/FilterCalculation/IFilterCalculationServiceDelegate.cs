/*
 * Evaluation hook. Calculate takes the same parameters as the JS overload of IsSuit, and Simplify
 * takes a filter and a JS environment and returns a string.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.Services.FilterCalculation {

    public interface IFilterCalculationServiceDelegate {
        bool Calculate(string filter, IList<IJsFieldData> jsFieldData,
            IJsEnvironment js);
        string Simplify(string filter, IJsEnvironment js);
    }
}
