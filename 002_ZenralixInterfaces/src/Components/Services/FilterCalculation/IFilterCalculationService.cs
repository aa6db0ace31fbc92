/*
 * Evaluates filter strings. IsSuit tests a filter against an instance given by ids or as an
 * object, optionally with explicit field definitions, against JS field data and a JS environment,
 * or with the filter alone. Simplify returns a filter string for a given instance. Two further
 * calls update instance views.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Components.Services.FilterCalculation
{
    public interface IFilterCalculationService
    {
        bool IsSuit(string filter, int coId, int ciId);
        bool IsSuit(string filter, CustomInstance instance);
        bool IsSuit(string filter, CustomInstance instance,
            IList<ICustomField> fields);
        bool IsSuit(string filter);
        bool IsSuit(string filter, IList<IJsFieldData> jsFieldData,
            IJsEnvironment js);
        /// <summary>
        /// Identifies the instance, its parent instance and the parent field, plus the view id.
        /// </summary>
        void UpdateInstanceViewsByInstance(int coId, int ciId, int parentCoId,
            int parentCiId, int parentFieldId, int viewId);
        void UpdateInstanceViewsBy(int coId, List<int> ids);
        string Simplify(string filter, CustomInstance instance,
            IList<ICustomField> fields);
        /// <summary>
        /// This overload identifies the instance and its parent by ids, and takes the field data as
        /// an array rather than a list.
        /// </summary>
        string Simplify(string filter, int coId, int ciId, int parentCoId,
            int parentCiId, IJsFieldData[] jsFieldData);
    }
}
